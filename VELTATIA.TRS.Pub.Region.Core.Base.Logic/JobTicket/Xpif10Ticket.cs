/*
 * Builds an XPIF job ticket as an XML document and writes it to disk, either alone or followed by
 * a PDF's bytes in the same file. Construction loads a name/value configuration, either from a
 * named config collection or from individual AppSettings keys. ResetJobTicket then reads a
 * template file found next to the assembly, fills in the job name, sides and a base media
 * collection, and keeps the result in _ticketXml. InsertTab, InsertCover and InsertSlipSheet each
 * append one page-override entry to that document, built with CreateMediaCol, taking settings from
 * the job's PubOptions or from the configuration as UseAgent decides. ResetJobTicket must run
 * before the other ticket methods, because they all work on _ticketXml, which starts as null.
 */
using System;
using System.Collections;

using System.Collections.Generic;
using System.Text;

using System.Reflection;

using System.Xml;
using System.IO;

using System.Collections.Specialized;

using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.JobTicket
{
    /// <summary>
    /// Holds mutable state (document, job, configuration), and every insert call adds to the same
    /// document, so one instance builds one ticket at a time. Calling ResetJobTicket again replaces
    /// the document and discards earlier overrides.
    /// </summary>
    public class Xpif10Ticket : IJobTicket
    {
        /// <summary>
        /// Filled with a single printer name on first use by Printers and kept afterwards.
        /// </summary>
        private ArrayList _printerList = null;

        /// <summary>
        /// The ticket being built. It is null until ResetJobTicket loads the template, and it is
        /// replaced on every reset.
        /// </summary>
        private XmlDocument _ticketXml = null;
        private Xpif10Attributes _attributes = null;

        /// <summary>
        /// Job whose PubOptions drive most choices, set by ResetJobTicket. While it is null,
        /// UseAgent reports true.
        /// </summary>
        private VELTATIA.TRS.Job.Interface.IJob _job = null;

        /// <summary>
        /// Replaced as a whole by InitializeXrxConfiguration. All lookups go through Get, which
        /// returns null for an absent key, so absent keys fall through to each method's defaults.
        /// </summary>
        private NameValueCollection _xrxConfiguration = new NameValueCollection();
        /// <summary>
        /// Loads only the configuration. The document stays null until ResetJobTicket is called.
        /// </summary>
        public Xpif10Ticket()
        {
            InitializeXrxConfiguration();
        }

        public Xpif10Ticket(string jobName,
            int pageSizeX,
            int pageSizeY,
            PlexVersion plex,
            JobQueue job)
        {
            InitializeXrxConfiguration();
            // Builds the ticket at once, so an instance made this way is ready for inserts and
            // GenerateJobTicket.
            ResetJobTicket(jobName, pageSizeX, pageSizeY, plex, null, job);
        }

        #region IJobTicket Members

        public IList Printers
        {
            get
            {
                // The list is built once. ArrayList.ReadOnly wraps that same list, so callers
                // cannot change its one entry through the returned IList.
                if (_printerList == null)
                {
                    _printerList = new ArrayList();
                    _printerList.Add("Xerox FreeFlow XPIF");
                }

                return ArrayList.ReadOnly(_printerList);
            }
        }

        public string Processor
        {
            get
            {
                // Fixed processor name, the same for every instance.
                return "XPIF 1.0";
            }
        }

        public bool PdfBase
        {
            get
            {
                return false;
            }
        }

        public IJobAttributes Attributes
        {
            get
            {
                // Created on first access; later calls return the same instance.
                if (_attributes == null)
                {
                    _attributes = new Xpif10Attributes();
                }

                return _attributes;
            }
        }

        /// <summary>
        /// Decides whether settings come from XrxConfiguration (true) or from the job's PubOptions
        /// (false). It is evaluated afresh on each access. It is true unless a job is set and its
        /// UseAgent option parses as false. For example, "False" gives false, while a missing
        /// option or text such as "no", which Convert.ToBoolean rejects, gives true.
        /// </summary>
        public bool UseAgent
        {
            get
            {
                if (_job != null &&
                    _job.PubOptions["UseAgent"] != null)
                {
                    try
                    {
                        // Convert.ToBoolean on a string ignores case and surrounding white space,
                        // so " TRUE " and "false" both parse.
                        return Convert.ToBoolean(_job.PubOptions["UseAgent"].ToString());
                    }
                    catch
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
        }

        public NameValueCollection XrxConfiguration
        {
            get { return _xrxConfiguration; }
            // The setter replaces the collection outright, and later ticket methods see the new
            // values on their next lookup.
            set { _xrxConfiguration = value; }
        }

        /// <summary>
        /// Fills XrxConfiguration from the "xrxConfiguration" collection when the helper returns
        /// one. Otherwise it copies each of fourteen known keys that have a value in AppSettings.
        /// Any exception leaves an empty collection, so every later lookup falls back to the
        /// defaults coded in the ticket methods.
        /// </summary>
        public void InitializeXrxConfiguration()
        {
            try
            {
                VELTATIA.TRS.Common.Utility.Helper.ConfigRetrievalHelper configurationRetrievalHelper = new ConfigRetrievalHelper();
                // Only a non-null collection from the helper is taken. A null result switches to
                // the AppSettings path below.
                if (configurationRetrievalHelper.GetConfigCollection("xrxConfiguration") != null)
                {
                    XrxConfiguration = configurationRetrievalHelper.GetConfigCollection("xrxConfiguration");
                }
                else
                {
                    //AppSettings setting backward compatibility section.
                    NameValueCollection xrxConfiguration = new NameValueCollection();
                    // A key is copied only when AppSettings has a value for it. A missing key is
                    // left out rather than stored as null, so a later Get still returns null and
                    // the caller's default applies.
                    if (AppSettings.Get("PublicationPaperType") != null)
                    {
                        xrxConfiguration.Add("PublicationPaperType", AppSettings.Get("PublicationPaperType"));
                    }
                    if (AppSettings.Get("PublicationPaperWeight") != null)
                    {
                        xrxConfiguration.Add("PublicationPaperWeight", AppSettings.Get("PublicationPaperWeight"));
                    }
                    if (AppSettings.Get("TabPaperType") != null)
                    {
                        xrxConfiguration.Add("TabPaperType", AppSettings.Get("TabPaperType"));
                    }
                    if (AppSettings.Get("TabPaperWeight") != null)
                    {
                        xrxConfiguration.Add("TabPaperWeight", AppSettings.Get("TabPaperWeight"));
                    }
                    if (AppSettings.Get("TabColor") != null)
                    {
                        xrxConfiguration.Add("TabColor", AppSettings.Get("TabColor"));
                    }
                    if (AppSettings.Get("TabWidth") != null)
                    {
                        xrxConfiguration.Add("TabWidth", AppSettings.Get("TabWidth"));
                    }
                    if (AppSettings.Get("TabHeight") != null)
                    {
                        xrxConfiguration.Add("TabHeight", AppSettings.Get("TabHeight"));
                    }
                    if (AppSettings.Get("SlipSheetPaperType") != null)
                    {
                        xrxConfiguration.Add("SlipSheetPaperType", AppSettings.Get("SlipSheetPaperType"));
                    }
                    if (AppSettings.Get("SlipSheetPaperWeight") != null)
                    {
                        xrxConfiguration.Add("SlipSheetPaperWeight", AppSettings.Get("SlipSheetPaperWeight"));
                    }
                    if (AppSettings.Get("HoleCount") != null)
                    {
                        xrxConfiguration.Add("HoleCount", AppSettings.Get("HoleCount"));
                    }
                    if (AppSettings.Get("CoverPageCommand") != null)
                    {
                        xrxConfiguration.Add("CoverPageCommand", AppSettings.Get("CoverPageCommand"));
                    }
                    if (AppSettings.Get("CoverPaperType") != null)
                    {
                        xrxConfiguration.Add("CoverPaperType", AppSettings.Get("CoverPaperType"));
                    }
                    if (AppSettings.Get("CoverPaperWeight") != null)
                    {
                        xrxConfiguration.Add("CoverPaperWeight", AppSettings.Get("CoverPaperWeight"));
                    }
                    if (AppSettings.Get("XpifDtdVersion") != null)
                    {
                        xrxConfiguration.Add("XpifDtdVersion", AppSettings.Get("XpifDtdVersion"));
                    }

                    // Replaces any earlier collection, including values set through the property
                    // before this call.
                    XrxConfiguration = xrxConfiguration;
                }
            }

            catch
            {
                // On failure the configuration is emptied rather than left as it was.
                NameValueCollection xrxConfiguration = new NameValueCollection();
                XrxConfiguration = xrxConfiguration;
            }
        }

        /// <summary>
        /// Starts a fresh ticket. It resolves paper type, hole count, weight and DTD name, loads
        /// the template, sets the job name and sides, and appends one media-col under
        /// job-template-attributes. It returns true when it completes. A missing template file or a
        /// template without the expected elements surfaces as an exception.
        /// </summary>
        public bool ResetJobTicket(string jobName,
            int pageSizeX,
            int pageSizeY,
            PlexVersion plex,
            string unit,
            VELTATIA.TRS.Job.Interface.IJob job)
        {
            // Set first so that every UseAgent check below reads this job's options.
            _job = job;
            Hashtable mediaDetails = new Hashtable();
            // Defaults used when no source supplies a value: weight 0, plain paper, no holes and
            // the built-in DTD file name.
            int paperWeight = 0;
            string paperType = "Plain";
            string holeCount = "0";
            string xpifVer = "xpif-v02062.dtd";

            //Get Xrx configuration parameters
            if (UseAgent)
            {
                if (XrxConfiguration.Get("PublicationPaperType") != null)
                {
                    paperType = XrxConfiguration.Get("PublicationPaperType");
                }
                // Holes follow the paper type alone. A type containing "Drilled" (case-sensitive)
                // gets 3 holes unless HoleCount is configured. For example, "Drilled Plain" with
                // HoleCount "2" gives "2".
                if (paperType.IndexOf("Drilled") >= 0)
                {
                    holeCount = "3";
                    if (XrxConfiguration.Get("HoleCount") != null)
                    {
                        holeCount = XrxConfiguration.Get("HoleCount");
                    }
                }
            }
            else
            {
                // Both the Drilled and HoleType options must be present. The count is the first
                // character of HoleType, so "3 Hole" gives "3". An empty HoleType makes Substring
                // throw, and the catch falls back to "3".
                if ((_job.PubOptions["Drilled"] != null) &&
                    (_job.PubOptions["HoleType"] != null))
                {
                    paperType = "Drilled";
                    try
                    {
                        holeCount = _job.PubOptions["HoleType"].Substring(0, 1);
                    }
                    catch
                    {
                        holeCount = "3";
                    }
                }
            }

            // The job's weight is used only when the agent is off. The configured value applies
            // when the agent is on, and also when the job has no PublicationWeight option.
            // Non-numeric text in either source gives 0.
            if ((_job.PubOptions["PublicationWeight"] != null) && (!UseAgent))
            {
                try
                {
                    paperWeight = Convert.ToInt32(_job.PubOptions["PublicationWeight"]);
                }
                catch
                {
                    paperWeight = 0;
                }
            }
            else
            {
                if (XrxConfiguration.Get("PublicationPaperWeight") != null)
                {
                    try
                    {
                        paperWeight = Convert.ToInt32(XrxConfiguration.Get("PublicationPaperWeight"));
                    }
                    catch
                    {
                        paperWeight = 0;
                    }
                }
            }

            // Same order of choice for the DTD name: the job's XPIFDTD option when the agent is
            // off, otherwise the configured XpifDtdVersion, otherwise the default.
            if ((_job.PubOptions["XPIFDTD"] != null) && (!UseAgent))
            {
                try
                {
                    xpifVer = _job.PubOptions["XPIFDTD"];
                }
                catch
                {
                    xpifVer = "xpif-v02062.dtd";
                }
            }
            else
            {
                if (XrxConfiguration.Get("XpifDtdVersion") != null)
                {
                    try
                    {
                        xpifVer = XrxConfiguration.Get("XpifDtdVersion");
                    }
                    catch
                    {
                        xpifVer = "xpif-v02062.dtd";
                    }
                }
            }

            //Modify XPIF Ticket template
            UTF8Encoding utf8 = new UTF8Encoding();

            // The template is looked up in the directory of this assembly's file, found from its
            // CodeBase URI. UnescapeDataString turns escapes such as %20 back into spaces, so the
            // path matches the file on disk.
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            string path = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            path = Path.Combine(path, "XPIFTicketTemplate.xml");
            StreamReader sr = new StreamReader(path);
            string contents = sr.ReadToEnd();

            // The template's marker text is replaced with the chosen DTD name before parsing, so
            // the name is already in the text that LoadXml reads.
            contents = contents.Replace("[3dcea164-4526-43de-8947-7d1a60fa3d35]", xpifVer);

            _ticketXml = new XmlDocument();
            // With no resolver, LoadXml fetches no external resources, so the DTD named by xpifVer
            // is not loaded while parsing.
            _ticketXml.XmlResolver = null;
            _ticketXml.LoadXml(contents);
            sr.Close();

            // Only the first job-name element in the template is set. If the template has none,
            // the indexer yields null and this line throws.
            _ticketXml.SelectNodes("//job-name")[0].InnerText = jobName;

            // Any PlexVersion other than the two duplex values, including Simplex, gives
            // "one-sided".
            switch (plex)
            {
                case PlexVersion.DuplexLong:
                    _ticketXml.SelectNodes("//sides")[0].InnerXml = "two-sided-long-edge";
                    break;
                case PlexVersion.DuplexShort:
                    _ticketXml.SelectNodes("//sides")[0].InnerXml = "two-sided-short-edge";
                    break;
                case PlexVersion.Simplex:
                default:
                    _ticketXml.SelectNodes("//sides")[0].InnerXml = "one-sided";
                    break;
            }

            // The base media has no color or mediaType entries, so CreateMediaCol writes only hole
            // count, weight and size for it.
            mediaDetails.Add("holeCount", holeCount);
            mediaDetails.Add("paperWeight", paperWeight);
            mediaDetails.Add("pageSizeX", pageSizeX);
            mediaDetails.Add("pageSizeY", pageSizeY);

            // Appended after the existing children of the first job-template-attributes element.
            _ticketXml.SelectNodes("//job-template-attributes")[0].AppendChild(CreateMediaCol(mediaDetails));
            mediaDetails.Clear();

            return true;
        }

        /// <summary>
        /// Makes no change to the document and reports success.
        /// </summary>
        public bool InsertTab(int pageNum,
            int pageSizeX, int pageSizeY, int paperWeight)
        {
            //Reserved purpose.
            return true;
        }

        /// <summary>
        /// Appends a page override that puts tab stock at the zero-based pageNum. The width starts
        /// as pageSizeX + 13. Colour, weight, type, holes, width and height can each be replaced
        /// from PubOptions or XrxConfiguration as described below. tabPosCount is written as
        /// media-order-count.
        /// </summary>
        public bool InsertTab(int pageNum,
            int pageSizeX, int pageSizeY, int tabPosCount, int paperWeight)
        {
            string paperType = "PreCutTab";
            string mediaType = "pre-cut-tabs";
            string holeCount = "0";
            string tabColour = "white";
            Hashtable mediaDetails = new Hashtable();

            // For example, 216 becomes 229. This widened value stays unless a TabWidth setting
            // replaces it below.
            pageSizeX = pageSizeX + 13;

            //Get Xrx configuration parameters
            if ((_job.PubOptions["TabColor"] != null) && (!UseAgent))
            {
                // The job's colour is used when the agent is off, and blank or white-space text
                // keeps "white". When the agent is on, or the job has no TabColor, a non-blank
                // configured TabColor applies instead.
                if (_job.PubOptions["TabColor"].Trim() != String.Empty)
                {
                    tabColour = _job.PubOptions["TabColor"];
                }
            }
            else
            {
                if (XrxConfiguration.Get("TabColor") != null)
                {
                    if (XrxConfiguration.Get("TabColor").Trim() != String.Empty)
                    {
                        tabColour = XrxConfiguration.Get("TabColor");
                    }
                }
            }

            // With the agent on, the caller's paperWeight is always overwritten: by the configured
            // TabPaperWeight, or by 0 when that key is absent or not a number.
            if (UseAgent)
            {
                if (XrxConfiguration.Get("TabPaperWeight") != null)
                {
                    try
                    {
                        paperWeight = Convert.ToInt32(XrxConfiguration.Get("TabPaperWeight"));
                    }
                    catch
                    {
                        paperWeight = 0;
                    }
                }
                else
                {
                    paperWeight = 0;
                }

                if (XrxConfiguration.Get("TabPaperType") != null)
                {
                    if (XrxConfiguration.Get("TabPaperType").Trim() != String.Empty)
                    {
                        paperType = XrxConfiguration.Get("TabPaperType");
                    }
                }
                // The type text sets both holes and cut. Text containing "Drilled" gives 3 holes
                // (or the configured HoleCount), and text containing "FullCut" switches to
                // full-cut-tabs, so "FullCutDrilled" sets both. The default "PreCutTab" matches
                // neither.
                if (paperType.IndexOf("Drilled") >= 0)
                {
                    holeCount = "3";
                    if (XrxConfiguration.Get("HoleCount") != null)
                    {
                        holeCount = XrxConfiguration.Get("HoleCount");
                    }
                }
                if (paperType.IndexOf("FullCut") >= 0)
                {
                    mediaType = "full-cut-tabs";
                }
            }
            else
            {
                // With the agent off, a TabWeight of exactly "0", or one that is not a number,
                // keeps the caller's paperWeight.
                if ((_job.PubOptions["TabWeight"] != null) &&
                    (String.Compare(_job.PubOptions["TabWeight"], "0") != 0))
                {
                    try
                    {
                        paperWeight = Convert.ToInt32(_job.PubOptions["TabWeight"]);
                    }
                    catch
                    {
                        //leave it as default
                    }
                }

                // A TabCut of "default" in any case keeps pre-cut-tabs. Any other value gives
                // full-cut only when it contains "Full Cut".
                if ((_job.PubOptions["TabCut"] != null) &&
                    (String.Compare(_job.PubOptions["TabCut"], "default", true) != 0))
                {
                    if (_job.PubOptions["TabCut"].IndexOf("Full Cut") >= 0)
                    {
                        mediaType = "full-cut-tabs";
                    }
                    else
                    {
                        mediaType = "pre-cut-tabs";
                    }
                }

                // Here the hole count is the text before " Hole", so "2 Hole Punch" gives "2".
                // When HoleType lacks " Hole", the count stays "0". The other methods take only
                // the first character instead.
                if ((_job.PubOptions["Drilled"] != null) &&
                    (_job.PubOptions["HoleType"] != null))
                {
                    try
                    {
                        int posHole = _job.PubOptions["HoleType"].IndexOf(" Hole");
                        if (posHole >= 0)
                        {
                            holeCount = _job.PubOptions["HoleType"].Substring(0, posHole);
                        }
                    }
                    catch
                    {
                        holeCount = "3";
                    }
                }
            }

            // Width order of choice: the job's TabWidth when the agent is off, otherwise the
            // configured TabWidth. Named sizes are checked in the order LTR, A4, A3
            // (case-sensitive) and give 229, 223 and 310. Any other value without "default" (in
            // any case) is parsed as a number, and a failed parse keeps the current width.
            if ((_job.PubOptions["TabWidth"] != null) &&
                (!UseAgent))
            {
                try
                {
                    if (_job.PubOptions["TabWidth"].IndexOf("LTR") >= 0)
                    {
                        pageSizeX = 229;
                    }
                    else if (_job.PubOptions["TabWidth"].IndexOf("A4") >= 0)
                    {
                        pageSizeX = 223;
                    }
                    else if (_job.PubOptions["TabWidth"].IndexOf("A3") >= 0)
                    {
                        pageSizeX = 310;
                    }
                    else if (_job.PubOptions["TabWidth"].ToLower().IndexOf("default") < 0)
                    {
                        try
                        {
                            pageSizeX = Convert.ToInt32(_job.PubOptions["TabWidth"]);
                        }
                        catch
                        {
                            //Use default
                        }
                    }
                }
                catch
                {
                    //Use default
                }
            }
            else
            {
                // With the agent on, or with no job TabWidth, a numeric configured TabWidth
                // replaces the width. Otherwise the width stays at pageSizeX + 13.
                if (XrxConfiguration.Get("TabWidth") != null)
                {
                    try
                    {
                        Int32 pos = Convert.ToInt32(XrxConfiguration.Get("TabWidth"));
                        pageSizeX = pos;
                    }
                    catch
                    {
                        //Use default
                    }
                }
            }

            // Height comes from the configuration in both modes. A missing or non-numeric
            // TabHeight keeps the caller's pageSizeY.
            if (XrxConfiguration.Get("TabHeight") != null)
            {
                try
                {
                    Int32 pos = Convert.ToInt32(XrxConfiguration.Get("TabHeight"));
                    pageSizeY = pos;
                }
                catch
                {
                    //Use default
                }
            }

            // Builds one override value from four parts: an input-documents range 1..1, a pages
            // range pageNum+1..pageNum+1, the media-col, and one-sided sides. For example, pageNum
            // 4 gives lower and upper bounds of 5, a single page.
            XmlElement valueElement = _ticketXml.CreateElement("value");
            valueElement.SetAttribute("syntax", "collection");

            XmlElement inputDocs = _ticketXml.CreateElement("input-documents");
            inputDocs.SetAttribute("syntax", "1setOf");

            XmlElement valueElement1 = _ticketXml.CreateElement("value");
            valueElement1.SetAttribute("syntax", "rangeOfInteger");

            XmlElement lowBound = _ticketXml.CreateElement("lower-bound");
            lowBound.SetAttribute("syntax", "integer");
            lowBound.InnerText = "1";

            XmlElement upperBound = _ticketXml.CreateElement("upper-bound");
            upperBound.SetAttribute("syntax", "integer");
            upperBound.InnerText = "1";

            valueElement1.AppendChild(lowBound);
            valueElement1.AppendChild(upperBound);

            inputDocs.AppendChild(valueElement1);
            valueElement.AppendChild(inputDocs);

            XmlElement pageOvr = _ticketXml.CreateElement("pages");
            pageOvr.SetAttribute("syntax", "1setOf");

            XmlElement valueElement2 = _ticketXml.CreateElement("value");
            valueElement2.SetAttribute("syntax", "rangeOfInteger");

            XmlElement lowBound1 = _ticketXml.CreateElement("lower-bound");
            lowBound1.SetAttribute("syntax", "integer");
            lowBound1.InnerText = (pageNum + 1).ToString();

            XmlElement upperBound1 = _ticketXml.CreateElement("upper-bound");
            upperBound1.SetAttribute("syntax", "integer");
            upperBound1.InnerText = (pageNum + 1).ToString();

            valueElement2.AppendChild(lowBound1);
            valueElement2.AppendChild(upperBound1);

            pageOvr.AppendChild(valueElement2);
            valueElement.AppendChild(pageOvr);

            // Hashtable.Add throws on a duplicate key. Each key is added once here on a fresh
            // table, so no duplicate occurs.
            mediaDetails.Add("color", tabColour);
            mediaDetails.Add("mediaType", mediaType);
            mediaDetails.Add("holeCount", holeCount);
            mediaDetails.Add("paperWeight", paperWeight);
            mediaDetails.Add("pageSizeX", pageSizeX);
            mediaDetails.Add("pageSizeY", pageSizeY);
            mediaDetails.Add("tabPosCount", tabPosCount);

            valueElement.AppendChild(CreateMediaCol(mediaDetails));
            mediaDetails.Clear();

            XmlElement sides1 = _ticketXml.CreateElement("sides");
            sides1.SetAttribute("syntax", "keyword");
            sides1.InnerXml = "one-sided";

            valueElement.AppendChild(sides1);
            
            // Added to the first page-overrides element after any earlier overrides, so repeated
            // calls collect in call order.
            _ticketXml.SelectNodes("//page-overrides")[0].AppendChild(valueElement);
            
            return true;
        }

        /// <summary>
        /// Appends a one-page stationery override at pageNum + 1, using the same range structure as
        /// InsertTab but with no colour or tab count. The size comes only from the arguments.
        /// </summary>
        public bool InsertCover(int pageNum, int pageSizeX, int pageSizeY, int paperWeight)
        {
            string holeCount = "0";
            string paperType = "Plain";
            string mediaType = "stationery";
            Hashtable mediaDetails = new Hashtable();

            // With the agent on, paperWeight is replaced by the configured CoverPaperWeight or by
            // 0. Holes follow the same "Drilled" rule as elsewhere, applied to CoverPaperType.
            if (UseAgent)
            {
                if (XrxConfiguration.Get("CoverPaperWeight") != null)
                {
                    try
                    {
                        paperWeight = Convert.ToInt32(XrxConfiguration.Get("CoverPaperWeight"));
                    }
                    catch
                    {
                        paperWeight = 0;
                    }
                }
                else
                {
                    paperWeight = 0;
                }

                if (XrxConfiguration.Get("CoverPaperType") != null)
                {
                    if (XrxConfiguration.Get("CoverPaperType").Trim() != String.Empty)
                    {
                        paperType = XrxConfiguration.Get("CoverPaperType");
                    }
                }
                if (paperType.IndexOf("Drilled") >= 0)
                {
                    holeCount = "3";
                    if (XrxConfiguration.Get("HoleCount") != null)
                    {
                        holeCount = XrxConfiguration.Get("HoleCount");
                    }
                }
            }
            else
            {
                // With the agent off, holes are checked only inside the CoverWeight test. If
                // CoverWeight is absent or "0", the cover keeps zero holes even when Drilled is
                // set.
                if ((_job.PubOptions["CoverWeight"] != null) &&
                    (String.Compare(_job.PubOptions["CoverWeight"], "0") != 0))
                {
                    try
                    {
                        paperWeight = Convert.ToInt32(_job.PubOptions["CoverWeight"]);
                    }
                    catch
                    {
                        //Leave it as default
                    }

                    if ((_job.PubOptions["Drilled"] != null) &&
                        (_job.PubOptions["HoleType"] != null))
                    {
                        try
                        {
                            // Takes the first character of HoleType, so "3 Hole" gives "3". Empty
                            // text makes Substring throw, and the catch falls back to "3".
                            holeCount = _job.PubOptions["HoleType"].Substring(0, 1);
                        }
                        catch
                        {
                            holeCount = "3";
                        }
                    }
                }
            }

            // Same override structure as in InsertTab; only the media-col contents differ.
            XmlElement valueElement = _ticketXml.CreateElement("value");
            valueElement.SetAttribute("syntax", "collection");

            XmlElement inputDocs = _ticketXml.CreateElement("input-documents");
            inputDocs.SetAttribute("syntax", "1setOf");

            XmlElement valueElement1 = _ticketXml.CreateElement("value");
            valueElement1.SetAttribute("syntax", "rangeOfInteger");

            XmlElement lowBound = _ticketXml.CreateElement("lower-bound");
            lowBound.SetAttribute("syntax", "integer");
            lowBound.InnerText = "1";

            XmlElement upperBound = _ticketXml.CreateElement("upper-bound");
            upperBound.SetAttribute("syntax", "integer");
            upperBound.InnerText = "1";

            valueElement1.AppendChild(lowBound);
            valueElement1.AppendChild(upperBound);

            inputDocs.AppendChild(valueElement1);
            valueElement.AppendChild(inputDocs);

            XmlElement pageOvr = _ticketXml.CreateElement("pages");
            pageOvr.SetAttribute("syntax", "1setOf");

            XmlElement valueElement2 = _ticketXml.CreateElement("value");
            valueElement2.SetAttribute("syntax", "rangeOfInteger");

            XmlElement lowBound1 = _ticketXml.CreateElement("lower-bound");
            lowBound1.SetAttribute("syntax", "integer");
            lowBound1.InnerText = (pageNum + 1).ToString();

            XmlElement upperBound1 = _ticketXml.CreateElement("upper-bound");
            upperBound1.SetAttribute("syntax", "integer");
            upperBound1.InnerText = (pageNum + 1).ToString();

            valueElement2.AppendChild(lowBound1);
            valueElement2.AppendChild(upperBound1);

            pageOvr.AppendChild(valueElement2);
            valueElement.AppendChild(pageOvr);

            // No color key is added, so CreateMediaCol writes no media-color for covers.
            mediaDetails.Add("mediaType", mediaType);
            mediaDetails.Add("holeCount", holeCount);
            mediaDetails.Add("paperWeight", paperWeight);
            mediaDetails.Add("pageSizeX", pageSizeX);
            mediaDetails.Add("pageSizeY", pageSizeY);

            valueElement.AppendChild(CreateMediaCol(mediaDetails));
            mediaDetails.Clear();

            XmlElement sides1 = _ticketXml.CreateElement("sides");
            sides1.SetAttribute("syntax", "keyword");
            sides1.InnerXml = "one-sided";

            valueElement.AppendChild(sides1);

            _ticketXml.SelectNodes("//page-overrides")[0].AppendChild(valueElement);

            return true;
        }

        /// <summary>
        /// Appends a one-page stationery override at pageNum + 1 with the given sheetColor. Weight
        /// and holes follow the same agent and job rules as InsertCover, using the SlipSheet and
        /// SlipWeight keys.
        /// </summary>
        public bool InsertSlipSheet(string sheetColor, int pageNum, int pageSizeX, int pageSizeY, int paperWeight)
        {
            string holeCount = "0";
            string paperType = "Plain";
            string mediaType = "stationery";

            Hashtable mediaDetails = new Hashtable();

            if (UseAgent)
            {
                if (XrxConfiguration.Get("SlipSheetPaperWeight") != null)
                {
                    try
                    {
                        paperWeight = Convert.ToInt32(XrxConfiguration.Get("SlipSheetPaperWeight"));
                    }
                    catch
                    {
                        paperWeight = 0;
                    }
                }
                else
                {
                    paperWeight = 0;
                }

                if (XrxConfiguration.Get("SlipSheetPaperType") != null)
                {
                    // Unlike the tab and cover types, a blank configured SlipSheetPaperType is
                    // used as it is. It contains no "Drilled", so it gives no holes.
                    paperType = XrxConfiguration.Get("SlipSheetPaperType");
                }
                if (paperType.IndexOf("Drilled") >= 0)
                {
                    holeCount = "3";
                    if (XrxConfiguration.Get("HoleCount") != null)
                    {
                        holeCount = XrxConfiguration.Get("HoleCount");
                    }
                }
            }
            else
            {
                // With the agent off, hole count is read only when SlipWeight is present and not
                // "0". Otherwise it stays "0".
                if ((_job.PubOptions["SlipWeight"] != null) &&
                    (String.Compare(_job.PubOptions["SlipWeight"], "0") != 0))
                {
                    try
                    {
                        paperWeight = Convert.ToInt32(_job.PubOptions["SlipWeight"]);
                    }
                    catch
                    {
                        //leave it as default
                    }

                    if ((_job.PubOptions["Drilled"] != null) &&
                        (_job.PubOptions["HoleType"] != null))
                    {
                        try
                        {
                            holeCount = _job.PubOptions["HoleType"].Substring(0, 1);
                        }
                        catch
                        {
                            holeCount = "3";
                        }
                    }
                }
            }

            XmlElement valueElement = _ticketXml.CreateElement("value");
            valueElement.SetAttribute("syntax", "collection");

            XmlElement inputDocs = _ticketXml.CreateElement("input-documents");
            inputDocs.SetAttribute("syntax", "1setOf");

            XmlElement valueElement1 = _ticketXml.CreateElement("value");
            valueElement1.SetAttribute("syntax", "rangeOfInteger");

            XmlElement lowBound = _ticketXml.CreateElement("lower-bound");
            lowBound.SetAttribute("syntax", "integer");
            lowBound.InnerText = "1";

            XmlElement upperBound = _ticketXml.CreateElement("upper-bound");
            upperBound.SetAttribute("syntax", "integer");
            upperBound.InnerText = "1";

            valueElement1.AppendChild(lowBound);
            valueElement1.AppendChild(upperBound);

            inputDocs.AppendChild(valueElement1);
            valueElement.AppendChild(inputDocs);

            XmlElement pageOvr = _ticketXml.CreateElement("pages");
            pageOvr.SetAttribute("syntax", "1setOf");

            XmlElement valueElement2 = _ticketXml.CreateElement("value");
            valueElement2.SetAttribute("syntax", "rangeOfInteger");

            XmlElement lowBound1 = _ticketXml.CreateElement("lower-bound");
            lowBound1.SetAttribute("syntax", "integer");
            lowBound1.InnerText = (pageNum + 1).ToString();

            XmlElement upperBound1 = _ticketXml.CreateElement("upper-bound");
            upperBound1.SetAttribute("syntax", "integer");
            upperBound1.InnerText = (pageNum + 1).ToString();

            valueElement2.AppendChild(lowBound1);
            valueElement2.AppendChild(upperBound1);

            pageOvr.AppendChild(valueElement2);
            valueElement.AppendChild(pageOvr);

            // A null sheetColor is stored as a null value, and CreateMediaCol treats it as absent
            // and writes no media-color.
            mediaDetails.Add("color", sheetColor);
            mediaDetails.Add("mediaType", mediaType);
            mediaDetails.Add("holeCount", holeCount);
            mediaDetails.Add("paperWeight", paperWeight);
            mediaDetails.Add("pageSizeX", pageSizeX);
            mediaDetails.Add("pageSizeY", pageSizeY);

            valueElement.AppendChild(CreateMediaCol(mediaDetails));
            mediaDetails.Clear();

            XmlElement sides1 = _ticketXml.CreateElement("sides");
            sides1.SetAttribute("syntax", "keyword");
            sides1.InnerXml = "one-sided";

            valueElement.AppendChild(sides1);

            _ticketXml.SelectNodes("//page-overrides")[0].AppendChild(valueElement);

            return true;
        }

        /// <summary>
        /// Builds a media-col element owned by _ticketXml but not attached to it; the caller
        /// appends it. Each key present with a non-null value adds one child, in a fixed order
        /// whatever the order of insertion: color, type, hole count, order count, weight, size. A
        /// null or empty table gives an empty media-col.
        /// </summary>
        public XmlElement CreateMediaCol(Hashtable mediaDetails)
        {
            XmlElement mediaCol = _ticketXml.CreateElement("media-col");
            mediaCol.SetAttribute("syntax", "collection");

            if (mediaDetails != null)
            {
                if (mediaDetails.Count > 0)
                {
                    if (mediaDetails["color"] != null)
                    {
                        XmlElement mediaColor = _ticketXml.CreateElement("media-color");
                        mediaColor.SetAttribute("syntax", "keyword");
                        // Colour is lowered, so "Blue" becomes "blue".
                        mediaColor.InnerText = mediaDetails["color"].ToString().ToLower();
                        mediaCol.AppendChild(mediaColor);
                    }

                    if (mediaDetails["mediaType"] != null)
                    {
                        XmlElement mediaType = _ticketXml.CreateElement("media-type");
                        mediaType.SetAttribute("syntax", "keyword");
                        mediaType.InnerText = mediaDetails["mediaType"].ToString();

                        mediaCol.AppendChild(mediaType);
                    }

                    if (mediaDetails["holeCount"] != null)
                    {
                        XmlElement holeCount = _ticketXml.CreateElement("media-hole-count");
                        holeCount.SetAttribute("syntax", "integer");
                        holeCount.InnerText = mediaDetails["holeCount"].ToString();

                        mediaCol.AppendChild(holeCount);
                    }

                    if (mediaDetails["tabPosCount"] != null)
                    {
                        XmlElement tabPosCount = _ticketXml.CreateElement("media-order-count");
                        tabPosCount.SetAttribute("syntax", "integer");
                        tabPosCount.InnerText = mediaDetails["tabPosCount"].ToString();

                        mediaCol.AppendChild(tabPosCount);
                    }
                    
                    if (mediaDetails["paperWeight"] != null)
                    {
                        XmlElement paperWeight = _ticketXml.CreateElement("media-weight-metric");
                        paperWeight.SetAttribute("syntax", "integer");
                        paperWeight.InnerText = mediaDetails["paperWeight"].ToString();

                        mediaCol.AppendChild(paperWeight);
                    }

                    // Size needs both dimensions. Each is multiplied by 100, so 216 by 279 becomes
                    // 21600 by 27900. Convert.ToInt32 takes the boxed ints that the callers store.
                    if ((mediaDetails["pageSizeX"] != null) &&
                        (mediaDetails["pageSizeY"] != null))
                    {
                        XmlElement mediaSize = _ticketXml.CreateElement("media-size");
                        mediaSize.SetAttribute("syntax", "collection");

                        XmlElement pageSizeX = _ticketXml.CreateElement("x-dimension");
                        pageSizeX.SetAttribute("syntax", "integer");
                        pageSizeX.InnerText = (Convert.ToInt32(mediaDetails["pageSizeX"]) * 100).ToString();

                        XmlElement pageSizeY = _ticketXml.CreateElement("y-dimension");
                        pageSizeY.SetAttribute("syntax", "integer");
                        pageSizeY.InnerText = (Convert.ToInt32(mediaDetails["pageSizeY"]) * 100).ToString();

                        mediaSize.AppendChild(pageSizeX);
                        mediaSize.AppendChild(pageSizeY);

                        mediaCol.AppendChild(mediaSize);
                    }
                }
            }

            return mediaCol;
        }

        /// <summary>
        /// Saves the current document as it is. It relies on ResetJobTicket having set _ticketXml.
        /// </summary>
        public bool GenerateJobTicket(string filePath)
        {
            _ticketXml.Save(filePath);

            return true;
        }

        /// <summary>
        /// Writes three things into one file in this order: the ticket XML, a single byte of value
        /// 13, then every byte of the PDF. The XML is first saved to a temporary file and copied
        /// across in blocks of 40960 characters.
        /// </summary>
        public bool GenerateJobTicket(string pdfPath, string filePath)
        {
            char[] buff = new char[40960];
            VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.PageCounter pgCount = new VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.PageCounter();
            // The temporary path comes from PageCounter, with a .tmp extension.
            string fileTemp = pgCount.GetPublisherTempFilePath(".tmp", null, "ipub");
            _ticketXml.Save(fileTemp);

            // File.Create truncates an existing file, so no old trailing bytes stay after what is
            // written here.
            BinaryWriter writer = new BinaryWriter(File.Create(filePath));

            // The temporary file is read back as text, and BinaryWriter.Write(char[]) encodes the
            // characters with the writer's encoding, UTF-8 by default.
            using (StreamReader reader = new StreamReader(fileTemp))
            {
                while (true)
                {
                    // ReadBlock returns 0 only at the end of the file, which ends the loop.
                    int nRead = reader.ReadBlock(buff, 0, 40960);
                    if (nRead > 0)
                        writer.Write(buff, 0, nRead);
                    else
                        break;
                }
            }

            byte[] delim = { 13 };
            writer.Write(delim);

            FileStream fileIn = File.OpenRead(pdfPath);
            BinaryReader fileInReader = new BinaryReader(fileIn, System.Text.Encoding.Default);

            int fileLen = 0;
            // The PDF is copied one byte at a time until the count reaches the stream length. The
            // encoding given to BinaryReader does not affect ReadByte, so the bytes pass through
            // unchanged.
            while (fileLen < fileIn.Length)
            {
                byte value = fileInReader.ReadByte();
                writer.Write(value);
                fileLen++;
            }

            fileInReader.Close();
            fileIn.Close();

            // Closing the writer flushes its buffered output and closes the file created by
            // File.Create.
            writer.Close();

            return true;
        }

        #endregion
    }

    /// <summary>
    /// A JobAttributes subclass whose constructor gives it a new, empty attribute table.
    /// </summary>
    internal class Xrx010300Attributes : JobAttributes
    {
        public Xrx010300Attributes()
        {
            AttrTable = new Hashtable();
        }
    }
}
