/*
 * Exports a Word template to another format through an injected Office application wrapper and
 * returns the path of the file it writes. Both public methods check the installed Office version
 * and then call ConvertByFormat. That method opens the template, chooses an output name that does
 * not yet exist, exports, and waits briefly before returning.
 */
using System;
using System.IO;
using System.Threading;
using VELTATIA.TRS.Common.Office.Interface;
using VELTATIA.TRS.Common.Office.Interface.Word;
using Unity;
using log4net;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Helpers
{
    public class WordDocumentConverter
    {
        private readonly ILog Logger = LogManager.GetLogger(typeof(WordDocumentConverter));

        /// <summary>
        /// Set by Unity property injection; ConvertByFormat disposes whatever instance this returns
        /// at the end of each conversion.
        /// </summary>
        [Dependency]
        public Func<IApp> GetWordApplication { get; set; }

        #region public methods

        /// <summary>
        /// Convert the template to XML format
        /// </summary>
        ///<param name="templateName">template name</param>
        ///<returns>XML file name</returns>
        public string ConvertToXml(string templateName)
        {
            try
            {
                // Office 2003 and None are rejected; the thrown exception is caught below, so it
                // is logged once at Error and again at Debug before it is rethrown.
                if (OfficeAppLoader.OfficeVersion != OfficeType.Office2003 &&
                    OfficeAppLoader.OfficeVersion != OfficeType.None)
                    return ConvertByFormat("XML", templateName);
                else
                {
                    Logger.Error("This office version is not supported.");
                    throw new Exception("This office version is not supported.");
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("An error occurred while trying to convert this document to Word 2003 XML format.", ex);

                throw ex;
            }
        }

        /// <summary>
        /// Convert the template to Rich Text format
        /// </summary>
        ///<param name="templateName">template name</param>
        ///<returns>Rich Text file name</returns>
        public string ConvertToRTF(string templateName)
        {
            try
            {
                if(OfficeAppLoader.OfficeVersion != OfficeType.Office2003 &&
                    OfficeAppLoader.OfficeVersion != OfficeType.None)
                    return ConvertByFormat("RTF", templateName);
                else
                {
                    Logger.Error("This office version is not supported.");
                    throw new Exception("This office version is not supported.");
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("An error occurred while trying to convert this document to RTF format.", ex);

                throw ex;
            }
        }
        #endregion

        #region private methods

        private string ConvertByFormat(string format, string templateName)
        {
            try
            {
                // The using blocks dispose the document before the application, including when
                // Export throws.
                using (IApp wordApp1 = GetWordApplication())
                {
                    using (IDocument wordDoc = wordApp1.Open(templateName, true))
                    {
                        // The output goes beside the template with the template's base name and an
                        // .xml extension, whichever format is requested.
                        string outputName = Path.GetDirectoryName(templateName) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(templateName) + ".xml";
                        outputName = GetUniqueOutputName(outputName.ToString());

                        // The format text ("XML" or "RTF") is passed straight to the document
                        // wrapper's Export.
                        wordDoc.Export(outputName, format);

                        // Allow time for the file handle to clear so that we can read the file
                        Thread.Sleep(600);

                        return outputName.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// If report.xml exists, this tries report0.xml, then report1.xml and so on in the same
        /// directory; unlike the CSV logger, there is no separator before the number.
        /// </summary>
        private string GetUniqueOutputName(string outputName)
        {
            String outputName1 = outputName;
            int index = 0;
            while (File.Exists(outputName.ToString()))
            {
                outputName = Path.GetDirectoryName(outputName1) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(outputName1) + index + ".xml";
                index++;
            }
            return outputName;
        }
       #endregion

    }
}
