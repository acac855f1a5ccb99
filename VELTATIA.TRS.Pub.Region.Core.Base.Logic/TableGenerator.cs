using System;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using log4net;
using Unity;
using Unity;
using VELTATIA.TRS.Common.Configuration.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    public class TableGenerator : Interface.ITableGenerator
    {
        #region Members
        [DllImport("winspool.drv", EntryPoint = "SetDefaultPrinter")]
        protected static extern bool SetDefaultPrinterW(string printerName);

        [DllImport("winspool.drv", EntryPoint = "FindFirstPrinterChangeNotification")]
        protected static extern IntPtr FindFirstPrinterChangeNotification(IntPtr handlePrinter, uint flags, uint options, IntPtr notifyOptions);

        [DllImport("winspool.drv", EntryPoint = "FindClosePrinterChangeNotification")]
        protected static extern bool FindClosePrinterChangeNotification(IntPtr handleChange);

        [DllImport("winspool.drv", EntryPoint = "OpenPrinter")]
        protected static extern long OpenPrinter(string printerName, ref IntPtr handlePrinter, int Default);

        [DllImport("winspool.drv", EntryPoint = "ClosePrinter")]
        protected static extern long ClosePrinter(IntPtr handlePrinter);

        [DllImport("kernel32.dll", EntryPoint = "WaitForSingleObject")]
        protected static extern long WaitForSingleObject(IntPtr handle, int timeOut);

        protected ILog _log = LogManager.GetLogger(typeof(TableGenerator));

        protected int PRINTER_CHANGE_DELETE_JOB { get; } = 1024;
        protected int INFINITE { get; } = -1;
        protected IntPtr INVALID_HANDLE_VALUE { get; } = new IntPtr(-1);
        protected IntPtr INVALID_ZERO_VALUE { get; } = new IntPtr(0);

        protected string RowIdPrefix { get; } = "velvovo_table_id_";
        protected string TableInfoSuffix { get; } = "-table_info.xml";
        protected string VelvovoPrinterRegistryEntry { get; } =
            @"Software\Microsoft\Windows NT\CurrentVersion\Print\Printers\VELVOVO Printer";
        protected string VelvovoPrinterName { get; } = "VELVOVO Printer";

        protected string StylePrefix { get; } = "IPubTableLevels";
        protected string TableStylePrefixConfig { get; } = "TableStylePrefixConfig";
        protected string XmlInformationID { get; } =
            "Publisher Generated Information. Please do not edit manually!{87487C83-2EF0-413e-8C26-A1057B5B833D}";

        protected static Common.Data.Logic.NullableBool _visibleWordDebug = new Common.Data.Logic.NullableBool();
        public static ListDictionary _fontLevels = new ListDictionary();
        #endregion Members

        [InjectionConstructor]
        public TableGenerator()
        {
        }

        #region Properties
        [Dependency] public Func<Common.Configuration.Interface.IConfig> GetConfigService { get; set; }
        [Dependency] public Func<Interface.IStringParser> GetStringParser { get; set; }
        [Dependency] public Func<Common.Core.Interface.IStringFormatValidator> GetStringFormatValidator { get; set; }
        [Dependency] public Func<Interface.IFileProperties> GetFilePropertiesService { get; set; }
        [Dependency] public Func<Interface.ITableGeneratorStrategy> GetTableGeneratorStrategy { get; set; }
        [Dependency] public Func<Common.Core.Logic.Vlm.VlmLinkFactory> GetLinkFactory { get; set; }
        [Dependency] public Func<Common.PDF.Interface.IDocument> CreatePdfDocument { get; set; }

        public static Common.Core.Interface.IWorkerProcess WorkerProcess { get; set; } = null;

        protected static bool VisibleWordDebug
        {
            get
            {
                if (!_visibleWordDebug.HasValue)
                {
                    _visibleWordDebug.Value = new Common.Utility.Helper.ConfigRetrievalHelper().GetBooleanConfig("VisibleWordDebug", false);
                }
                return _visibleWordDebug.Value;
            }
        }

        protected static Common.Core.Interface.ITableNode CurrentNode { get; set; } = null;
        protected static Common.Core.Interface.ITable Table =>
            (CurrentNode != null) ? (CurrentNode.TableContent.Table) : (null);

        public static bool UsingBookmarkLevels 
        {
            get
            {
                if (BookLevels == null) { return false; }
                else if ((BookLevels.Count == 1) && (BookLevels[0].ToString() == "0")) { return false; }
                else return true;
            }
        }

        public static Common.PDF.Interface.IDocument PdfDoc { get; } = null;
        public static ListDictionary FontLevels { get { return _fontLevels; } }

        public static ArrayList BookLevels { get; set; } = null;

        public static int PageCount { get; private set; } = 0;

        public static VELTATIA.TRS.Job.Interface.IJob CurrentJob { get; set; } = null;
        public static Common.Core.Interface.IPubOptions PubOptions { get; set; } = null;
        public static VELTATIA.TRS.Common.Core.Interface.ILogWriter LogWriter { get; set; } = null;

        public static string TemplatePath { get; set; } = null;
        public static string WordFilePath { get; set; } = null;
        public static string PdfFilePath { get; set; } = null;

        public bool IsIndentTableEntries { get; set; } = true;
        public bool AddForRepeatingRow { get; set; } = false;
        #endregion Properties

        #region Xml Constants
        public string XmlNameSpace => "http://ns.garvanex.com/publisher/4.0/";
        public string XmlElemVelvovoTableXrefs => "velvovo-table-xrefs";
        public string XmlAttrPageNumber => "table-page-number";
        public string XmlAttrFontFamily => "font-family";
        public string XmlAttrWordStyle => "word-style";
        public string XmlAttrFontSize => "font-size";
        public string XmlAttrFontColor => "font-color";
        public string XmlAttrFontBold => "font-bold";
        public string XmlAttrFontItalic => "font-italic";
        public string XmlAttrFontUnderline => "font-underline";
        //velvovo-table-xrefs-TableRow tags
        public string XmlAttrNodeId => "node-id";
        public string XmlAttrDestDefinition => "dest-definition";
        public string XmlAttrDestType => "dest-type";
        public string XmlAttrDestIsVirtual => "dest-is-virtual";
        public string XmlAttrDestinationPage => "page-destination";

        public string XmlAttrLeftPadding => "left-padding";
        public string XmlAttrCellVertAlign => "vert-alignment";
        public string XmlAttrCellHorizAlign => "horiz-alignment";

        public string XmlAttrRowText => "row-text";
        public string XmlAttrRow => "row";
        public string XmlAttrRows => "rows";
        public string XmlAttrRowId => "row-id";

        public string XmlAttrColumns => "columns";
        public string XmlAttrColumn => "column";
        public string XmlAttrColumnWidth => "width";
        public string XmlAttrColumnLeft => "left";
        public string XmlAttrColumnTopPad => "top-pad";
        public string XmlAttrColumnBottomPad => "bottom-pad";
        public string XmlAttrColumnFormatString => "format-string";

        public string XmlAttrRowTop => "top";
        public string XmlAttrRowHeight => "height";
        public string XmlAttrRowIndex => "row-index";
        #endregion Xml Constants

        #region PDF Table
        public bool GenerateWordAndPDFTable(Common.Core.Interface.ITableNode tableNode,
                                               Common.Core.Interface.ILogWriter logger,
                                               string templatePath, string wordFilePath, string pdfFilePath)
        {
            CurrentNode = tableNode;
            
            UpdateStatusAndLog($"Generating Word Table {CurrentNode.Name}",
                               Common.Data.Interface.Enums.MessageSeverity.Debug,
                               true);

            Interface.IStringParser parser = GetStringParser();
            BookLevels = parser.ParseLevelString(CurrentNode.TableContent.BookmarkLevels);

            if (!Common.Utility.Helper.StringHelper.IsNullOrEmpty(CurrentNode.TableContent.BookmarkLevels, false))
            {
                UpdateStatusAndLog("Analyzing bookmarks.",
                                   Common.Data.Interface.Enums.MessageSeverity.Debug,
                                   true);
            }
            if ((CurrentNode != null) && (CurrentNode.ContentType != Common.Data.Interface.Enums.TableContentType.NotSet))
            {
                if ((BookLevels.Count == 1) && (BookLevels[0].ToString() == "0")) { BookLevels[0] = "all"; }
            }

            TemplatePath = templatePath;
            WordFilePath = wordFilePath;
            PdfFilePath = pdfFilePath;

            Logic.Tables.TableEntryCollection entries =
                tableNode.GetTableDocumentData(logger, false) as Tables.TableEntryCollection;

            bool retVal = false;

            if ((Common.Office.Interface.OfficeAppLoader.OfficeVersion == Common.Office.Interface.OfficeType.Word2007) ||
                (Common.Office.Interface.OfficeAppLoader.OfficeVersion == Common.Office.Interface.OfficeType.Word2003))
            {
                string error = "No Word version that meets the system requirements was found. Please install Word 2013 or later.";

                UpdateStatusAndLog(error, Common.Data.Interface.Enums.MessageSeverity.Error, true);
                return false;
            }

            entries.IsIndentTableEntries = IsIndentTableEntries;

            retVal = GetTableGeneratorOfficeHelper().GenerateWordAndPDFTable(entries);

            if (retVal)
            {
                UpdateStatusAndLog($"Table {CurrentNode.Name} has been generated",
                                   Common.Data.Interface.Enums.MessageSeverity.Debug,
                                   true);
                
                DeleteVirtualBookmarks(tableNode);
            }
            else
            {
                UpdateStatusAndLog($"Table {CurrentNode.Name} generation has failed",
                                   Common.Data.Interface.Enums.MessageSeverity.Error,
                                   true);
            }

            return retVal;
        }

        public Interface.ITableGeneratorStrategy GetTableGeneratorOfficeHelper()
        {
            Interface.ITableGeneratorStrategy helper = GetTableGeneratorStrategy();
            helper.SetAddForRepeatingRowFlag(AddForRepeatingRow);
            return helper;
        }

        protected void DeleteVirtualBookmarks(Common.Core.Interface.ITableNode tableNode)
        {
            // Bookmarks generated for the entries on the table cannot be deleted within
            // the GenerateEntryOutline method because there may be more than one level set as virtual.
            // Therefore, they are being deleted after all first level bookmarks have been generated.
            try
            {
                string flag = System.Configuration.ConfigurationManager.AppSettings[
                    "DeleteVirtualBookmarksAfterGeneratingToc"];
                if (!Common.Utility.Helper.StringHelper.IsNullOrEmpty(flag, true) &&
                    (flag.ToLower() == "true"))
                {
                    if (tableNode.DmsRendition != null)
                    {
                        GetLinkFactory().DeleteBookmarks(tableNode, true);
                    }
                }
            }
            catch
            {
                UpdateStatusAndLog("Fail to delete the virtual bookmarks.",
                                   Common.Data.Interface.Enums.MessageSeverity.Warning,
                                   true);
            }
        }

        public bool GeneratePDFTable(Common.Core.Interface.ITableNode tableNode,
                                        string wordFilePath, string pdfFilePath)
        {
            CurrentNode = tableNode;

            UpdateStatusAndLog($"Starting PDF Conversion Process for node {CurrentNode.Name}",
                               Common.Data.Interface.Enums.MessageSeverity.Debug,
                               true);

            WordFilePath = wordFilePath;
            PdfFilePath = pdfFilePath;

            bool retVal = false;

            if ((Common.Office.Interface.OfficeAppLoader.OfficeVersion == Common.Office.Interface.OfficeType.Word2007) ||
                (Common.Office.Interface.OfficeAppLoader.OfficeVersion == Common.Office.Interface.OfficeType.Word2003))
            {
                string error = "No Word version that meets the system requirements was found. Please install Word 2013 or later.";
                
                UpdateStatusAndLog(error, Common.Data.Interface.Enums.MessageSeverity.Error, true);
                return false;
            }

            retVal = GetTableGeneratorOfficeHelper().GeneratePDFTable();

            if (retVal)
            {
                UpdateStatusAndLog($"Table {CurrentNode.Name} has been converted to PDF.",
                                   Common.Data.Interface.Enums.MessageSeverity.Debug,
                                   true);
  
                DeleteVirtualBookmarks(tableNode);
            }
            else
            {
                UpdateStatusAndLog($"Unable to convert Word table {CurrentNode.Name} to PDF. Conversion Failed.", 
                                   Common.Data.Interface.Enums.MessageSeverity.Error,
                                   true);
            }

            return retVal;
        }
        #endregion PDF Table

        #region Utility
        protected bool SetXrefAsDocInfo(string tempPdf, XmlDocument tableInfo)
        {
            Common.PDF.Interface.IDocument pdfDoc = null;
            try
            {
                pdfDoc = CreatePdfDocument();
                bool isReadOnly;

                if (!Common.Win.IO.File.Exists(tempPdf))
                {
                    string message =
                        "PDF Table does not exist at location {0}. Cannot complete table rendering. Rendering failed.";
                    message = String.Format(message, tempPdf);

                    UpdateStatusAndLog(message, Common.Data.Interface.Enums.MessageSeverity.Error, true);
                    return false;
                }

                pdfDoc.Open(tempPdf, out isReadOnly);

                pdfDoc.SetMetaData(XmlNameSpace, tableInfo.InnerXml);

                #region TablePDFPropertiesChanges
                // Setting the properties of the file using these options.
                if ((PubOptions != null) && (PubOptions.TablePDFProperties != null))
                {
                    Interface.IFileProperties properties = GetFilePropertiesService();
                    properties.SetPdfProperties(PubOptions.TablePDFProperties, pdfDoc);
                }
                #endregion TablePDFPropertiesChanges

                if (PubOptions.GenerateTableBookmarks)
                {
                    PopulateBookmarksByTableInfo(pdfDoc, tableInfo);
                }

                pdfDoc.Save();
                PageCount = pdfDoc.PageCount;

                return true;
            }
            catch (Exception e)
            {
                string message =
                    "An exception occurred while trying to store pdf table metadata.\n\nException:{0}";
                message = String.Format(message, e.ToString());

                UpdateStatusAndLog(message, Common.Data.Interface.Enums.MessageSeverity.Error, true);
                return false;
            }
            finally
            {
                if (pdfDoc != null)
                {
                    pdfDoc.Close();
                    if (Marshal.IsComObject(pdfDoc)) Marshal.ReleaseComObject(pdfDoc);
                    pdfDoc = null;
                }
            }
        }

        public void PopulateBookmarksByTableInfo(Common.PDF.Interface.IDocument document, XmlDocument tableInfo)
        {
            UpdateStatusAndLog($"Generating bookmarks for the Table {CurrentNode.Name}.", 
                               Common.Data.Interface.Enums.MessageSeverity.Debug,
                               true);
            
            Common.PDF.Interface.IPage page = document.GetPage(0);
            int cropX1, cropY1, cropX2, cropY2;
            page.GetCropBox(out cropX1, out cropY1, out cropX2, out cropY2);

            int pageHeight = cropY1 - cropY2;
            int pageWidth = cropX2 - cropX1;
            Common.PDF.Interface.IBookmark bookmark = document.Bookmark;

            Hashtable hashTree = new Hashtable();

            string xpath = @"//{0}";
            xpath = String.Format(xpath, XmlAttrRow);
            XmlNodeList rows = tableInfo.SelectNodes(xpath);

            if (rows == null) return;

            Common.Utility.Helper.ConfigRetrievalHelper configHelper =
                new Common.Utility.Helper.ConfigRetrievalHelper();
            bool TableBookmarksHasHierarchy = configHelper.GetBooleanConfig("BuildHierarchyForTableBookmarks", true);

            int leftPaddingValue = 0;
            int leftPaddingValuePre = 0;
            Common.PDF.Interface.IBookmark currBookmark = null;
            foreach (XmlNode tableRow in rows)
            {
                if (tableRow.Attributes[XmlAttrPageNumber] == null) continue;

                string pageNumber = tableRow.Attributes[XmlAttrPageNumber].Value;
                try
                {
                    int tempPageNumber = Convert.ToInt32(pageNumber);
                    if (tempPageNumber <= 0) continue; //don't create bookmark
                }
                catch
                {
                    continue;
                }

                string nodeId = (tableRow.Attributes[XmlAttrNodeId] != null) ?
                    tableRow.Attributes[XmlAttrNodeId].Value : string.Empty;
                string label = (tableRow.Attributes[XmlAttrRowText] != null) ?
                    tableRow.Attributes[XmlAttrRowText].Value : string.Empty;

                string destinationPage = (tableRow.Attributes[XmlAttrDestinationPage] != null) ?
                    tableRow.Attributes[XmlAttrDestinationPage].Value : string.Empty;

                leftPaddingValue = (tableRow.Attributes[XmlAttrLeftPadding] != null) ?
                     Convert.ToInt32(tableRow.Attributes[XmlAttrLeftPadding].Value) : 0;

                if (currBookmark == null || leftPaddingValue == 0 || !TableBookmarksHasHierarchy)
                {
                    hashTree.Clear();
                    leftPaddingValuePre = leftPaddingValue;
                    currBookmark = bookmark.AddNewChild(label);
                    currBookmark.Action = document.CreateActionByPage("GoTo", 0, "XYZ",
                        0, 0, pageWidth, pageHeight, 10000, 
                        string.Empty, 0);
                    hashTree.Add(tableRow, currBookmark);
                }
                else
                {
                    Common.PDF.Interface.IBookmark parentHashValue = null;
                    Common.PDF.Interface.IBookmark addedBookmark = null;
                    if (leftPaddingValue > leftPaddingValuePre)
                    {
                        parentHashValue = currBookmark;
                    }
                    else if (leftPaddingValue == leftPaddingValuePre)
                    {
                        parentHashValue = currBookmark.Parent;
                    }
                    else if (leftPaddingValue < leftPaddingValuePre)
                    {
                        XmlNode prevNode = tableRow.PreviousSibling;
                        while (prevNode != null)
                        {
                            prevNode = prevNode.PreviousSibling;
                            if (prevNode == null) break;
                            int tempLeftPaddingValue = (prevNode.Attributes[XmlAttrLeftPadding] != null) ?
                                Convert.ToInt32(prevNode.Attributes[XmlAttrLeftPadding].Value) : 0;
                            if (tempLeftPaddingValue < leftPaddingValue)
                            {
                                if (prevNode.Attributes[XmlAttrPageNumber] == null) continue;
                                string pageNo = prevNode.Attributes[XmlAttrPageNumber].Value;

                                try
                                {
                                    int tempPageNo = Convert.ToInt32(pageNo);
                                    if (tempPageNo <= 0) continue;
                                }
                                catch
                                {
                                    continue;
                                }

                                
                                break;
                            }
                        }
                        parentHashValue = (prevNode != null) ?
                            (Common.PDF.Interface.IBookmark)hashTree[prevNode] : null;
                        if (parentHashValue == null) parentHashValue = bookmark;
                    }
                    addedBookmark = parentHashValue.AddNewChild(label);
                    addedBookmark.Action = document.CreateActionByPage("GoTo", 0, "XYZ",
                        0, 0, pageWidth, pageHeight, 10000, 
                        string.Empty, 0);
                    hashTree.Add(tableRow, addedBookmark);
                    currBookmark = addedBookmark;
                    leftPaddingValuePre = leftPaddingValue;
                }
            }
        }

        public bool ValidateLevels(string levels, char sep)
        {
            try
            {
                Common.Core.Interface.IStringFormatValidator validator = GetStringFormatValidator();
                foreach (string s in levels.Split(sep))
                {
                    string level = s.Trim();
                    if (level.IndexOf('-') >= 0)
                    {
                        string[] values = level.Split('-');
                        if (values.Length != 2 || !validator.IsNumeric(values[0]) || !validator.IsNumeric(values[1]) ||
                            Convert.ToInt32(values[0]) > Convert.ToInt32(values[1]))
                            return false;
                    }
                    else
                    {
                        if (!validator.IsNumeric(level))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
         }

        public void UpdateStatusAndLog(string message, Common.Data.Interface.Enums.MessageSeverity severity, bool createTaskLog = false)
        {
            if (LogWriter == null)
            {
                if (createTaskLog)
                  if (WorkerProcess != null) WorkerProcess.SetStatusMessage(message, severity);

                switch (severity)
                {
                    case Common.Data.Interface.Enums.MessageSeverity.Debug:
                        _log.Info(message);
                        break;
                    case Common.Data.Interface.Enums.MessageSeverity.Error:
                        _log.Error(message);
                        break;
                    case Common.Data.Interface.Enums.MessageSeverity.Warning:
                        _log.Warn(message);
                        break;
                    case Common.Data.Interface.Enums.MessageSeverity.Verbose:
                        _log.Debug(message);
                        break;
                }
            }
            else
            {
                if (createTaskLog) LogWriter.Write(message, severity, message);
                else LogWriter.Write(message, severity, string.Empty);
            }
        }

        public void HandleProcessCancellation()
        {
            if (WorkerProcess != null)
            {
                WorkerProcess.CheckCancellationFlag();
            }
        }

        #region Protected Functions
        protected string GetStylePrefix()
        {
            Common.Configuration.Interface.IConfig config = 
                GetConfigService().GetConfig("Preferences", TableStylePrefixConfig);

            if ((config != null) && ( config.ID != 0 ))
            { return config.StringValue; }
            else  return StylePrefix;
        }

        public string XmlCharacterWhitelist(string inString)
        {
            if (inString == null) return null;

            StringBuilder retVal = new StringBuilder();
            char currentChar;

            for (int i = 0; i < inString.Length; i++)
            {
                currentChar = inString[i];
                if ((currentChar == (char)0x9) ||
                    (currentChar == (char)0xA) ||
                    (currentChar == (char)0xD) ||
                    ((currentChar >= (char)0x20) && (currentChar <= (char)0xD7FF)) ||
                    ((currentChar >= (char)0xE000) && (currentChar <= (char)0xFFFD)))
                {
                    retVal.Append(currentChar);
                }
            }
            return retVal.ToString();
        }



        protected bool SaveTableInfo(XmlDocument tableInfo, string wordFilePath)
        {
            string fileName = String.Empty;

            try
            {
                fileName = GetXmlInformationFileName(wordFilePath);
                tableInfo.Save(fileName);

                return true;
            }
            catch (Exception e)
            {
                string message =
                    "Publisher was unable to save the table information file to {0}. Please make sure you have the correct permissions and try again.\n\n Exception:{1}";
                message = String.Format(message, fileName, e.ToString());

                UpdateStatusAndLog(message, Common.Data.Interface.Enums.MessageSeverity.Error, true);
                return false;
            }
        }

        protected string GetXmlInformationFileName(string wordFilePath)
        {
            string fileName = System.IO.Path.GetDirectoryName(wordFilePath);
            fileName = fileName + System.IO.Path.DirectorySeparatorChar;
            fileName = fileName + System.IO.Path.GetFileNameWithoutExtension(wordFilePath) + TableInfoSuffix;

            return fileName;
        }

        protected XmlDocument RetrieveTableInfo(string wordFilePath)
        {
            string message;
            string fileName = string.Empty;

            try
            {
                fileName = GetXmlInformationFileName(wordFilePath);

                if (Common.Win.IO.File.Exists(fileName))
                {
                    XmlDocument tableInfo = new XmlDocument();
                    tableInfo.Load(fileName);

                    return tableInfo;
                }
                else
                {
                    message = "Publisher was unable to retrieve the table information file {0} because the file does not exist. Please re-generate the Word table and try to convert again.";
                    message = String.Format(message, fileName);

                    UpdateStatusAndLog(message, Common.Data.Interface.Enums.MessageSeverity.Error, true);
                    return null;
                }
            }
            catch (Exception e)
            {
                message = "Publisher was unable to retrieve the table information file {0}. Please make sure you have the correct permissions and try again.\n\n Exception:{1}";
                message = String.Format(message, fileName, e.ToString());

                UpdateStatusAndLog(message, Common.Data.Interface.Enums.MessageSeverity.Error, true);
                return null;
            }
        }
        #endregion Protected Functions
        #endregion Utility
    }
}
