using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Utilities;
using log4net;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using Unity;

namespace VELTATIA.TRS.WCF.DMS.Repository.MetaRepository
{
    public class DmsValidation : IDmsValidation, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public System.Func<IServiceHelper> GetServiceHelper { get; set; }

        #region File signature
        private static readonly byte[] DOC = new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
        private static readonly byte[] TIFF = new byte[] { 0x49, 0x49, 0x2A, 0x00 };
        private static readonly byte[] OGG = new byte[] { 0x4F, 0x67, 0x67, 0x53, 0x00, 0x02, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static readonly byte[] MP3 = new byte[] { 0xFF, 0xFB, 0x30 };
        private static readonly byte[] TORRENT = new byte[] { 0x64, 0x38, 0x3A, 0x61, 0x6E, 0x6E, 0x6F, 0x75,
        0x6E, 0x63, 0x65 };
        private static readonly byte[] RAR = new byte[] { 0x52, 0x61, 0x72, 0x21, 0x1A, 0x07, 0x00 };
        private static readonly byte[] ICO = new byte[] { 0x00, 0x00, 0x01, 0x00 };
        private static readonly byte[] EXE_DLL = new byte[] { 0x4D, 0x5A };
        private static readonly byte[] WAV_AVI = new byte[] { 0x52, 0x49, 0x46, 0x46 };
        private static readonly byte[] WMV_WMA = new byte[] { 0x30, 0x26, 0xB2, 0x75, 0x8E, 0x66, 0xCF,
        0x11, 0xA6, 0xD9, 0x00, 0xAA, 0x00, 0x62, 0xCE, 0x6C };
        private static readonly byte[] SWF = new byte[] { 0x46, 0x57, 0x53 };
        private static readonly byte[] BMP = new byte[] { 0x42, 0x4D };
        private static readonly byte[] GIF = new byte[] { 0x47, 0x49, 0x46, 0x38 };
        private static readonly byte[] JPG = new byte[] { 0xFF, 0xD8, 0xFF };
        private static readonly byte[] TTF = new byte[] { 0x00, 0x01, 0x00, 0x00, 0x00 };
        private static readonly byte[] PNG = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00,
         0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52 };
        private static readonly byte[] PDF = new byte[] { 0x25, 0x50, 0x44, 0x46 };
        private static readonly byte[] ZIP_DOCX = new byte[] { 0x50, 0x4B, 0x03, 0x04 };
        #endregion End File signature

        /// <summary>
        /// Only PDF, JPG, PNG, BMP, GIF, DOCX and DOC are checked against their header bytes; any
        /// other type is accepted without reading the file. Every exception, including a null
        /// sourceContent, makes the method return false.
        /// </summary>
        public bool IsValidContentType(DmsContent sourceContent,
            string fileName, string contentType)
        {
            try
            {
                FileType fileType = GetFileType(contentType);
                //The other type return valid since it may be costly to read and 
                //it is out of scope
                if (fileType == FileType.Other)
                {
                    return true;
                }

                using (LogTimerFactory.WebServiceTimer(Log, "IsValid - sourceContent: '" + sourceContent?.DmsFile?.FullPath +
                    "', fileName: '" + fileName +
                    "', contentType: '" + contentType + "'"))
                {
                    using (IDmsMetaRepository dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
                    {

                        // The extension is replaced by contentType, so the name used in the timer
                        // logs carries the declared type.
                        fileName = Path.ChangeExtension(fileName, contentType);

                        using (LogTimerFactory.DMSTimer(Log, "IsValid - File: '" + sourceContent.DmsFile.FullPath + "', FileName: '" + fileName + "'"))
                        {
                            using (TempFile tempFile = new TempFile())
                            {
                                string tempFileName = tempFile.GetTempFileName(null);
                                // checkResult stays empty and is passed to
                                // FileGetFileWithContentType as a plain string. The log message is
                                // built before the call, so it shows the empty value.
                                string checkResult = "";
                                using (LogTimerFactory.DMSTimer(Log, "IsValid - File - FileGetFile: '" + sourceContent.DmsFile.FullPath +
                                    "', CheckSum: '" + checkResult + "'"))
                                {
                                    dmsMetaRepository.FileGetFileWithContentType(
                                        sourceContent.DmsFile, sourceContent.ContentType, tempFile.FullName, checkResult);
                                }

                                using (FileStream fs = new FileStream(tempFile.FullName,
                                    FileMode.Open, FileAccess.Read, FileShare.Read))
                                {
                                    using (BinaryReader binaryReader = new BinaryReader(fs))
                                    {
                                        // Reads at most 50 bytes, which covers the longest
                                        // signature used here (16 bytes). A file shorter than a
                                        // signature yields fewer bytes, and the match then fails.
                                        Byte[] arrHeader = binaryReader.ReadBytes(50);
                                        return IsValidFile(arrHeader, contentType);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// The order of the checks matters: "docx" must be tested before "doc", because "doc" is a
        /// substring of "docx". Matching is by substring and is case-sensitive, so "PDF" falls
        /// through to Other.
        /// </summary>
        private FileType GetFileType(string fileContentType)
        {
            if (fileContentType.Contains("pdf"))
            {
                return FileType.PDF;
            }

            // The single | evaluates both Contains calls; the result is the same as ||.
            if (fileContentType.Contains("jpg") | fileContentType.Contains("jpeg"))
            {
                return FileType.JPG;
            }

            if (fileContentType.Contains("png"))
            {
                return FileType.PNG;
            }

            if (fileContentType.Contains("bmp"))
            {
                return FileType.BMP;
            }

            if (fileContentType.Contains("gif"))
            {
                return FileType.GIF;
            }

            if (fileContentType.Contains("docx"))
            {
                return FileType.DOCX;
            }

            if (fileContentType.Contains("doc"))
            {
                return FileType.DOC;
            }

            return FileType.Other;
        }

        private bool IsValidFile(byte[] bytFile, string fileContentType)
        {
            FileType filetype = GetFileType(fileContentType);
            switch (filetype)
            {
                case FileType.PDF:
                    {
                        return IsMatchBytes(PDF, bytFile);
                    }
                case FileType.JPG:
                    {
                        return IsMatchBytes(JPG, bytFile);
                    }
                case FileType.PNG:
                    {
                        return IsMatchBytes(PNG, bytFile);
                    }
                case FileType.BMP:
                    {
                        return IsMatchBytes(BMP, bytFile);
                    }
                case FileType.GIF:
                    {
                        return IsMatchBytes(GIF, bytFile);
                    }
                case FileType.DOCX:
                    {
                        return IsMatchBytes(ZIP_DOCX, bytFile);
                    }
                case FileType.DOC:
                    {
                        // DOC also accepts the ZIP header, so a .docx declared as doc still
                        // passes.
                        bool isValid = IsMatchBytes(DOC, bytFile);
                        if (isValid) return isValid;

                        return IsMatchBytes(ZIP_DOCX, bytFile);
                    }
                default:
                    return true;
            }
        }

        /// <summary>
        /// Take stops at the end of a short array, so a file shorter than chkBytes compares unequal
        /// rather than throwing. For example, 2 bytes checked against the 4-byte PDF signature
        /// gives false.
        /// </summary>
        private bool IsMatchBytes(byte[] chkBytes, byte[] bytFile)
        {
            try
            {
                return bytFile.Take(chkBytes.Length).SequenceEqual(chkBytes);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }
        }

        public void Dispose()
        {
        }
    }
}
