/*
 * Reads SAS transport files, which are laid out in 80-byte records. ParseMetaData reads the
 * library headers and fixes the file version; every header-text property depends on that version.
 * FillSASDatasetContents then reads one member's headers, variable descriptors and optional label
 * sections, and hands off to ParseObs. ParseObs locates the observation area and counts its rows
 * without loading them. ParseObsRecords later seeks back to the saved location and fills the
 * dataset's table with a requested range of rows. The current file is held in _TF, so a
 * version-dependent property must not be read before an entry method assigns it.
 */
using VELTATIA.TRS.Common.Utility.Helper.SAS_Transport_File.SAS_Ultilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace VELTATIA.TRS.Common.Utility.Helper.SAS_Transport_File
{
    public class TransportParser
    {
        /// <summary>
        /// Eight-character, blank-padded fields, compared against fixed-width slices of header
        /// records.
        /// </summary>
        const string _sas8B = "SAS     ";	//asc
        const string _saslib8B = "SASLIB  ";
        const string _sasdata8B = "SASDATA ";

        /// <summary>
        /// Every header record, and every padded section end, occupies whole records of this
        /// length.
        /// </summary>
        const long _XPTRecLen = 80;		//80 bytes
        const byte _ASCIISpace = 0x20;		//' '

        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(Activator));

        SASConverter _sasConverter { get { return new SASConverter(); } }

        /// <summary>
        /// Each string is the first 48 characters of a header record. Index 0 is library, 1 member,
        /// 2 descriptor, 3 namestr and 4 observation; the properties below select by index.
        /// </summary>
        string[] _V5headers = { "HEADER RECORD*******LIBRARY HEADER RECORD!!!!!!!",
	                            "HEADER RECORD*******MEMBER  HEADER RECORD!!!!!!!",
	                            "HEADER RECORD*******DSCRPTR HEADER RECORD!!!!!!!",
	                            "HEADER RECORD*******NAMESTR HEADER RECORD!!!!!!!",
	                            "HEADER RECORD*******OBS     HEADER RECORD!!!!!!!"};
        string[] _V8headers = { "HEADER RECORD*******LIBV8   HEADER RECORD!!!!!!!",
                                "HEADER RECORD*******MEMBV8  HEADER RECORD!!!!!!!",
                                "HEADER RECORD*******DSCPTV8 HEADER RECORD!!!!!!!",
                                "HEADER RECORD*******NAMSTV8 HEADER RECORD!!!!!!!",
                                "HEADER RECORD*******OBSV8   HEADER RECORD!!!!!!!" };
        /// <summary>
        /// Label sections may appear between the namestr records and the observation header. V8
        /// entries carry name and label only; V9 entries also carry format and informat.
        /// </summary>
        string _V8LabelHeader = "HEADER RECORD*******LABELV8 HEADER RECORD!!!!!!!";
        string _V9LabelHeader = "HEADER RECORD*******LABELV9 HEADER RECORD!!!!!!!";

        /// <summary>
        /// Each entry method assigns this. The header-text properties read its Version.
        /// </summary>
        TransportFile _TF = null;

        string MemberHDR
        {
            get
            {
                switch (_TF.Version)
                {
                    case TransportFile.XPTVER.V5: return _V5headers[1];
                    case TransportFile.XPTVER.V8: return _V8headers[1];
                }
                // Returns null for UNKNOWN, so the comparison against a real header fails and the
                // caller takes its error branch.
                return null;
            }
        }

        string DescriptorHDR
        {
            get
            {
                switch (_TF.Version)
                {
                    case TransportFile.XPTVER.V5: return _V5headers[2];
                    case TransportFile.XPTVER.V8: return _V8headers[2];
                }
                return null;
            }
        }

        string NameStrHDR
        {
            get
            {
                switch (_TF.Version)
                {
                    case TransportFile.XPTVER.V5: return _V5headers[3];
                    case TransportFile.XPTVER.V8: return _V8headers[3];
                }
                return null;
            }
        }

        string ObsHDR
        {
            get
            {
                switch (_TF.Version)
                {
                    case TransportFile.XPTVER.V5: return _V5headers[4];
                    case TransportFile.XPTVER.V8: return _V8headers[4];
                }
                return null;
            }
        }

        /// <summary>
        /// Reads the file's first three records. The first record identifies the version. If it
        /// matches neither version, the file is marked UNKNOWN and parsing goes on, so later header
        /// comparisons fail. The second record supplies SAS version, OS and creation stamp, and the
        /// third the modification stamp. Afterwards fs sits at the first member header.
        /// </summary>
        internal void ParseMetaData(TransportFile tfile, FileStream fs)
        {
            _TF = tfile;

            // On a short read GrabHeader returns an empty string, and this Substring then throws
            // ArgumentOutOfRangeException.
            string hdr = GrabHeader(fs).Substring(0, 48);

            if (hdr == _V5headers[0]) _TF.Version = TransportFile.XPTVER.V5;
            else if (hdr == _V8headers[0]) _TF.Version = TransportFile.XPTVER.V8;
            else
            {
                _TF.Version = TransportFile.XPTVER.UNKNOWN;
                _log.Error("Invalid SAS transport file, error in file header.");
            }

            string hdr2 = GrabHeader(fs);
            hdr2.Substring(0, 8).CompareTo(_sas8B);

            // The version comes from characters 24-31 only when the record starts with two "SAS"
            // fields followed by "SASLIB". Otherwise it is empty.
            tfile.SASVersion = hdr2.Substring(0, 8) == _sas8B && hdr2.Substring(8, 8) == _sas8B && hdr2.Substring(16, 8) == _saslib8B ? hdr2.Substring(24, 8) : string.Empty;
            tfile.SASOS = hdr2.Substring(32, 8);
            // The creation stamp fills the record's last 16 characters, 64-79.
            tfile.FileCreated = _sasConverter.ParseSASDate(hdr2.Substring(64, 16));

            string hdr3 = GrabHeader(fs);
            tfile.FileModified = _sasConverter.ParseSASDate(hdr3.Substring(0, 16));

        }//ParseMetaData

        /// <summary>
        /// Reads exactly one 80-byte record. Each byte becomes the char with the same code, so
        /// bytes above 127 become Latin-1 characters rather than being replaced. If fewer than 80
        /// bytes arrive, it returns an empty string; the stream has still advanced past whatever
        /// was read.
        /// </summary>
        private string GrabHeader(FileStream fs)
        {
            byte[] buff = new byte[80];
            char[] raw = new char[80];

            if (fs.Read(buff, 0, buff.Length) != 80)
            {
                _log.Error("Invalid SAS transport file, unexpected end of file.");
                return string.Empty;
            }
            for (int i = 0; i < buff.Length; i++)
                raw[i] = Convert.ToChar(buff[i]);

            return new string(raw, 0, raw.Length);
        }//GrabHeader

        /// <summary>
        /// Expects fs at a member header record. Reads the member, descriptor and namestr headers,
        /// the namestr records, any label sections and the observation header. On the first
        /// inconsistency it logs and returns false. Otherwise it returns ParseObs's end-of-file
        /// flag: true when no further member follows.
        /// </summary>
        internal bool FillSASDatasetContents(TransportDataset xptds, FileStream fs)
        {
            _TF = xptds.TransportFile;
            bool eof = false;

            //prolog in library ..
            long fpos = fs.Position;
            string hdr = GrabHeader(fs);

            if (hdr.Substring(0, 48) != MemberHDR)
            {
                _log.Error("Invalid SAS transport file, unexpected end of file.");
                return false;
            }

            int nsTruncSize;
            // Characters 74-77 of the member header give the size of each namestr record, 140 or
            // 136 bytes. ParseNamestr reads that many bytes per variable.
            if (hdr.Substring(74, 4).CompareTo("0140") == 0)
                nsTruncSize = 140;
            else if (hdr.Substring(74, 4).CompareTo("0136") == 0)
                nsTruncSize = 136;
            else
            {
                _log.Error("Invalid SAS transport file, error in member record.");
                return false;
            }

            string hdr2 = GrabHeader(fs);
            string dsc = hdr2.Substring(0, 48) == DescriptorHDR ? GrabHeader(fs) : string.Empty;

            if (dsc.Substring(0, 8).CompareTo(_sas8B) != 0)
            {
                _log.Error("Invalid SAS transport file, error in descriptor record.");
                return false;
            }

            // V5 stores an 8-character name. Later versions use a 32-character name, which moves
            // the version and OS fields 24 characters further on.
            if (_TF.Version == TransportFile.XPTVER.V5)
            {
                xptds.Name = dsc.Substring(8, 8);
                xptds.SASVersion = dsc.Substring(16, 8) == _sasdata8B ? dsc.Substring(24, 8) : string.Empty;
                xptds.SASOS = dsc.Substring(32, 8);
            }
            else
            {
                xptds.Name = dsc.Substring(8, 32);
                xptds.SASVersion = dsc.Substring(40, 8) == _sasdata8B ? dsc.Substring(48, 8) : string.Empty;
                xptds.SASOS = dsc.Substring(56, 8);
            }

            if (xptds.Name != null) xptds.Name = xptds.Name.TrimEnd();

            // In both versions the creation stamp sits in the descriptor's last 16 characters.
            string ctstamp = dsc.Substring(64, 16);
            xptds.FileCreated = _sasConverter.ParseSASDate(ctstamp);

            string md = GrabHeader(fs);
            string mdtstamp = md.Substring(0, 16);
            xptds.FileModified = _sasConverter.ParseSASDate(mdtstamp);

            // The label runs from character 32 to the end of the record in V5, which is 48
            // characters. Otherwise it is 40 characters.
            if (_TF.Version == TransportFile.XPTVER.V5)
                xptds.Label = md.Substring(32, 48);
            else
                xptds.Label = md.Substring(32, 40);

            if (xptds.Label != null) xptds.Label = xptds.Label.Trim();

            string ns = GrabHeader(fs);
            // The variable count is the 4 characters at 54-57; for example "0003" gives 3. If the
            // header does not match, the empty string makes Convert.ToInt32 throw FormatException.
            string nvs = ns.Substring(0, 48) == NameStrHDR ? ns.Substring(54, 4) : string.Empty;
            xptds.VarCount = Convert.ToInt32(nvs);

            if (xptds.VarCount <= 0)
            {
                _log.Error("Invalid SAS transport file, number of variables is <= 0.");
                return false;
            }

            xptds.Namestrs = new List<SASNamestr>();

            // tbytes is the offset within the current record after each namestr. Three 140-byte
            // namestrs give 60, then 40, then 20.
            int tbytes = 0;
            for (int i = 0; i < xptds.VarCount; i++)
            {
                SASNamestr nstr = new SASNamestr();
                ParseNamestr(nstr, fs, nsTruncSize);
                // A character variable may have any non-negative length. A numeric one may hold at
                // most 8 bytes, since ParseObsRecords copies it into an 8-byte buffer.
                if (nstr.Length < 0 || (!nstr.IsCharacter() && nstr.Length > 8))
                {
                    _log.Error("Invalid SAS transport file, error in NAMESTR record.");
                    return false;
                }
                xptds.Namestrs.Add(nstr);
                tbytes = (int)((tbytes + nsTruncSize) % _XPTRecLen);
            }

            // Namestrs are packed back to back, and the section is padded to a record boundary.
            // With tbytes 20, the stream skips 60 bytes to reach the next header.
            long nsResiduals = tbytes == 0 ? 0 : _XPTRecLen - tbytes;
            fs.Seek(nsResiduals, SeekOrigin.Current);

            bool haveV8Hdr;
            string str;
            // Any number of label sections, of either kind and in any order, may come before the
            // observation header. The loop stops at the first record that is neither.
            do
            {
                haveV8Hdr = false;
                str = GrabHeader(fs);
                string str48 = str.Substring(0, 48);
                if (str48 == _V8LabelHeader)
                {
                    haveV8Hdr = true;

                    int totalReadLabel = 0;
                    // Characters 48-52 hold the number of label entries in this section.
                    int V8LabelCount = int.Parse(str.Substring(48, 5));
                    for (int i = 0; i < V8LabelCount; i++)
                    {
                        int readLabel = readV8Header(xptds, fs);
                        if (readLabel < 0)
                        {
                            _log.Error("Invalid SAS transport file, error in label record.");
                            return false;
                        }
                        totalReadLabel += readLabel;
                    }

                    // Label entries are also packed and then padded to whole records. For example,
                    // 95 bytes read gives a skip of 80 - 15 = 65.
                    long V8ResidualCount = totalReadLabel % _XPTRecLen == 0 ? 0 : _XPTRecLen - totalReadLabel % _XPTRecLen;
                    fs.Seek(V8ResidualCount, SeekOrigin.Current);
                }

                if (str48 == _V9LabelHeader)
                {
                    haveV8Hdr = true;

                    int totalReadLabel = 0;
                    int V8LabelCount = int.Parse(str.Substring(48, 5));
                    for (int i = 0; i < V8LabelCount; i++)
                    {
                        int readLabel = readV9Header(xptds, fs);
                        if (readLabel < 0)
                        {
                            _log.Error("Invalid SAS transport file, error in label record.");
                            return false;
                        }
                        totalReadLabel += readLabel;
                    }

                    long V8ResidualCount = totalReadLabel % _XPTRecLen == 0 ? 0 : _XPTRecLen - totalReadLabel % _XPTRecLen;
                    fs.Seek(V8ResidualCount, SeekOrigin.Current);
                }
            } while (haveV8Hdr);

            // After the loop, str holds the first record that is not a label header, and it must
            // be the observation header.
            if (str.Substring(0, 48) != ObsHDR)
            {
                _log.Error("Invalid SAS transport file, NAMESTR list is truncated.");
                return false;
            }

            return ParseObs(xptds, fs, eof);

        }//FillSASDatasetContents

        /// <summary>
        /// Reads one extended label entry. A 10-byte prefix holds five big-endian 16-bit values:
        /// the variable number, then the lengths of name, label, format and informat. Those four
        /// texts follow the prefix. The 1-based variable number selects the namestr whose label,
        /// format and informat get replaced. Returns the bytes consumed, or -1 for an out-of-range
        /// number; in that case the texts are left unread.
        /// </summary>
        private int readV9Header(TransportDataset xptds, FileStream fs)
        {
            byte[] arr = new byte[10];
            fs.Read(arr, 0, arr.Length);

            int var_num = GetInt16(arr, 0);
            int var_name_size = GetInt16(arr, 2);
            int var_label_size = GetInt16(arr, 4);
            int var_format_size = GetInt16(arr, 6);
            int var_informat_size = GetInt16(arr, 8);

            if (var_num < 1 || var_num > xptds.Namestrs.Count) return -1;

            // Lengths are unsigned 16-bit values. Sizes 4, 10, 8 and 0 give 22 data bytes and a
            // return value of 32.
            int total_length = var_name_size + var_label_size + var_format_size + var_informat_size;
            byte[] data = new byte[total_length];
            fs.Read(data, 0, total_length);

            string varName = System.Text.Encoding.ASCII.GetString(data, 0, var_name_size);
            string label = System.Text.Encoding.ASCII.GetString(data, var_name_size, var_label_size);
            string format = System.Text.Encoding.ASCII.GetString(data, var_name_size + var_label_size, var_format_size);
            string informat = System.Text.Encoding.ASCII.GetString(data, var_name_size + var_label_size + var_format_size, var_informat_size);

            SASNamestr nstr = xptds.Namestrs[var_num - 1];
            nstr.LabelLength = var_label_size;
            nstr.Format = format;
            nstr.Informat = informat;
            nstr.Label = label;

            return total_length + 10;
        }

        /// <summary>
        /// Same layout as readV9Header, but with a 6-byte prefix holding only variable number, name
        /// length and label length. Only the label is stored. Returns the bytes consumed, or -1.
        /// </summary>
        private int readV8Header(TransportDataset xptds, FileStream fs)
        {
            byte[] arr = new byte[6];
            fs.Read(arr, 0, arr.Length);

            int var_num = GetInt16(arr, 0);
            int var_name_size = GetInt16(arr, 2);
            int var_label_size = GetInt16(arr, 4);

            if (var_num < 1 || var_num > xptds.Namestrs.Count) return -1;

            int total_length = var_name_size + var_label_size;
            byte[] data = new byte[total_length];
            fs.Read(data, 0, total_length);

            string varName = System.Text.Encoding.ASCII.GetString(data, 0, var_name_size);
            string label = System.Text.Encoding.ASCII.GetString(data, var_name_size, var_label_size);

            SASNamestr nstr = xptds.Namestrs[var_num - 1];
            nstr.LabelLength = var_label_size;
            nstr.Label = label;

            return total_length + 6;
        }

        /// <summary>
        /// Records where observation data begins. It then scans forward record by record to the
        /// next member header or to end of file, which measures the data's length. The row count
        /// comes from that length and the summed variable lengths. When rows are shorter than a
        /// record, it discounts trailing all-blank row slots, because they cannot be told apart
        /// from padding. Returns true if the scan reached end of file.
        /// </summary>
        bool ParseObs(TransportDataset xptds, FileStream fs, bool eof)
        {
            byte[] buff = new byte[80];
            char[] raw = new char[80];

            // This is the position right after the observation header. ParseObsRecords seeks here
            // and steps back one record to check that header again.
            xptds.DataLocation = fs.Position;

            fs.Read(buff, 0, buff.Length);
            string hdr = System.Text.Encoding.ASCII.GetString(buff, 0, 48);

            // The loop ends either at a member header, with the stream just past it, or on a short
            // read.
            while (hdr.Substring(0, 48) != MemberHDR)
            {
                raw[0] = Convert.ToChar(buff[0]);

                for (int i = 1; i < buff.Length; i++)
                    raw[i] = Convert.ToChar(buff[i]);

                string sraw = new string(raw, 0, raw.Length);

                if (fs.Read(buff, 0, 80) < 80)
                {
                    eof = true;
                    break;
                }
                hdr = System.Text.Encoding.ASCII.GetString(buff, 0, 48);
            }

            if (!eof)
            {
                // Steps back over the member header and the record before it, then re-reads that
                // last data record into buff. The stream now sits at the end of the data, and buff
                // holds the final data record.
                fs.Seek(-1 * _XPTRecLen * 2, SeekOrigin.Current);
                fs.Read(buff, 0, 80);
                long loc = fs.Position;
            }

            //need to use the namestr record info ..
            //Add lengths up to get record length, then 
            //calc records til we run into one that has any data ..
            int tlen = 0;
            // Each observation stores its variables back to back with no separators, so row width
            // is the sum of their lengths. For example, lengths 8, 8 and 20 give 36.
            foreach (SASNamestr nstr in xptds.Namestrs)
                tlen += nstr.Length;

            xptds.DataBuffSize = tlen;

            long floc = fs.Position;

            long preRead = floc - xptds.DataLocation;
            // npad is the part of the observation area that does not fill a whole row. With width
            // 36 and preRead 160, npad is 16.
            long npad = preRead % xptds.DataBuffSize;

            if (xptds.DataBuffSize < _XPTRecLen)
            {
                // rem is the offset, within the last record, of the last row that fits completely.
                // With preRead 160 and width 36 it is 80 - 16 - 36 = 28: the row starting at byte
                // 108.
                long rem = _XPTRecLen - npad - xptds.DataBuffSize;

                while (rem >= 0 && IsAllBlanks(buff, rem, xptds.DataBuffSize))
                {
                    // Each blank slot moves rem back one row width. From 28, one blank slot gives
                    // -8, which means the previous row straddles into the record before.
                    rem -= xptds.DataBuffSize;
                    if (rem < 0)
                    {
                        // Seeking rem - 80 back from the end of the data reaches the start of the
                        // straddling row. For example, 160 - 88 = 72.
                        fs.Seek(rem - _XPTRecLen, SeekOrigin.Current);

                        fs.Read(buff, 0, (int)xptds.DataBuffSize);

                        if (IsAllBlanks(buff, 0, xptds.DataBuffSize))
                            rem -= xptds.DataBuffSize;

                        // Puts the stream back at the end of the data. Only this one straddling
                        // row is checked across the record boundary.
                        fs.Seek(floc, SeekOrigin.Begin);
                        break;
                    }
                }
                // Counts the rows that start before offset rem + width in the last record. With
                // preRead 160 and width 36: rem 28 gives (80 + 28 + 36) / 36 = 4, rem -8 gives 3,
                // and rem -44 gives 2.
                xptds.ObsCount = (preRead - _XPTRecLen + rem + xptds.DataBuffSize) / xptds.DataBuffSize;
            }
            else
            {
                // Rows fill every whole width, and the remainder npad is padding. Width 100 with
                // preRead 400 gives 4.
                xptds.ObsCount = (preRead - npad) / xptds.DataBuffSize;
            }

            return eof;
        }//ParseObs

        /// <summary>
        /// True when every byte in [offset, offset + length) is an ASCII space. A length of zero
        /// gives true.
        /// </summary>
        bool IsAllBlanks(byte[] buff, long offset, long length)
        {
            for (long i = offset; i < offset + length; i++)
            {
                if (buff[i] != _ASCIISpace) return false;
            }
            return true;
        }

        /// <summary>
        /// Decodes one namestr record of nstrsize bytes into namestr. Numbers are big-endian shorts
        /// and one int at fixed offsets; text fields are blank-padded and trimmed of surrounding
        /// spaces. Only V8 files carry the 32-character name at byte 88 and the label length at
        /// byte 120. That long name replaces the 8-character name only when it is not blank.
        /// </summary>
        void ParseNamestr(SASNamestr namestr, FileStream fs, int nstrsize)
        {
            char[] _raw = new char[40];

            byte[] buff = new byte[nstrsize];
            fs.Read(buff, 0, nstrsize);

            namestr.Type = _sasConverter.ParseShort(buff, 0);
            namestr.Length = _sasConverter.ParseShort(buff, 4);
            namestr.Varnum = _sasConverter.ParseShort(buff, 6);

            // The 40-character _raw is reused for every field. Each string is built from only the
            // first n positions, so leftovers from the longer label never leak into a shorter
            // field.
            for (int i = 0; i < 8; i++)
                _raw[i] = Convert.ToChar(buff[8 + i]);
            namestr.Name = new string(_raw, 0, 8).Trim();

            for (int i = 0; i < 40; i++)
                _raw[i] = Convert.ToChar(buff[16 + i]);
            namestr.Label = new string(_raw, 0, 40).Trim();

            for (int i = 0; i < 8; i++)
                _raw[i] = Convert.ToChar(buff[56 + i]);
            namestr.Format = new string(_raw, 0, 8).Trim();

            namestr.FormatWidth = _sasConverter.ParseShort(buff, 64);
            namestr.FormatDecimals = _sasConverter.ParseShort(buff, 66);
            namestr.Alignment = (SASNamestr.Alignments)_sasConverter.ParseShort(buff, 68);

            for (int i = 0; i < 8; i++)
                _raw[i] = Convert.ToChar(buff[72 + i]);
            namestr.Informat = new string(_raw, 0, 8).Trim();

            namestr.InformatLength = _sasConverter.ParseShort(buff, 80);
            namestr.InformatDecimals = _sasConverter.ParseShort(buff, 82);
            // ParseObsRecords does not use Position. It works out offsets by summing lengths in
            // namestr order.
            namestr.Position = _sasConverter.ParseInt(buff, 84);

            //v8 names
            if (_TF.Version != TransportFile.XPTVER.V8) return;

            for (int i = 0; i < 32; i++)
                _raw[i] = Convert.ToChar(buff[88 + i]);
            string name = new string(_raw, 0, 32).Trim();

            if (name.Length > 0) namestr.Name = name;

            namestr.LabelLength = _sasConverter.ParseShort(buff, 120);

        }//ParseNamestr

        /// <summary>
        /// Fills buff from the stream and maps each byte to the char with the same code. The
        /// returned string spans all of raw, so a raw longer than buff adds trailing characters
        /// from earlier use or '\0'.
        /// </summary>
        private string ReadBuff(FileStream fs, byte[] buff, char[] raw)
        {
            if (buff == null) throw new ArgumentNullException("buff");
            if (raw == null) throw new ArgumentNullException("raw");
            if (raw.Length < buff.Length) throw new ArgumentException("raw.Length must be >= buff.Length");

            fs.Read(buff, 0, buff.Length);

            for (int i = 0; i < buff.Length; i++)
                raw[i] = Convert.ToChar(buff[i]);

            return new string(raw, 0, raw.Length);
        }

        /// <summary>
        /// Appends up to count rows to xptds.Data, starting at the zero-based observation start and
        /// stopping early at ObsCount. It needs DataLocation, DataBuffSize, ObsCount and Namestrs
        /// as set by FillSASDatasetContents, and xptds.Data must have a column named after each
        /// variable.
        /// </summary>
        internal void ParseObsRecords(TransportDataset xptds, FileStream fs, long start, int count)
        {
            _TF = xptds.TransportFile;

            fs.Seek(xptds.DataLocation, SeekOrigin.Begin);

            long bufflen = xptds.DataBuffSize;
            byte[] buff = new byte[bufflen];

            byte[] hdrbuff = new byte[80];
            char[] hdrraw = new char[80];

            // DataLocation lies just after the observation header, so stepping back one record
            // re-reads that header to check the saved location. On a mismatch the error is logged
            // and no rows are added.
            fs.Seek(-80, SeekOrigin.Current);
            string hdr = ReadBuff(fs, hdrbuff, hdrraw);

            if (hdr.Substring(0, 48) != ObsHDR)
            {
                _log.Error("Invalid SAS transport file, error in observation header.");
            }
            else
            {
                if (start > 0)
                    fs.Seek(start * bufflen, SeekOrigin.Current);

                for (int n_obs = 0; n_obs < count && start + n_obs < xptds.ObsCount; n_obs++)
                {
                    int offset = 0;

                    fs.Read(buff, 0, buff.Length);

                    DataRow row = xptds.Data.NewRow();
                    for (int v = 0; v < xptds.Namestrs.Count; v++)
                    {
                        SASNamestr nstr = xptds.Namestrs[v];

                        if (nstr.IsCharacter())
                        {
                            char[] raw = new char[nstr.Length];
                            // Bytes map one-to-one to chars, and the SASCharacter constructor then
                            // trims trailing blanks.
                            for (int i = 0; i < nstr.Length; i++) raw[i] = Convert.ToChar(buff[i + offset]);
                            SASCharacter s = new SASCharacter(raw, 0, nstr.Length);
                            row[nstr.Name] = s;
                        }
                        else
                        {//numeric
                            // A numeric shorter than 8 bytes keeps its leading bytes, and the rest
                            // of data stays zero. A 3-byte value becomes those 3 bytes followed by
                            // five zero bytes.
                            byte[] data = new byte[8];
                            Buffer.BlockCopy(buff, offset, data, 0, nstr.Length);

                            SASNumeric num = _sasConverter.XPTConvert(data, 0);
                            row[nstr.Name] = num;
                        }
                        // Offsets are running sums of the lengths in namestr order, so Namestrs
                        // must stay in record order.
                        offset += nstr.Length;
                    }
                    xptds.Data.Rows.Add(row);
                }
            }
        }//ParseRecords

        //SAS transport files are big-endian
        public int GetInt16(byte[] buff, int offset)
        {
            // Reads two bytes in machine order and swaps them on little-endian machines, so bytes
            // 0x01 0x02 give 258 either way. The result is unsigned, from 0 to 65535.
            UInt16 t_bytes = (UInt16)BitConverter.ToInt16(buff, offset);
            int t_int = t_bytes;
            if (BitConverter.IsLittleEndian)
                t_int = ((t_bytes & 0xff) << 8) | ((t_bytes & 0xff00) >> 8);
            return t_int;
        }
    }//TransportParser
}
