using VELTATIA.TRS.Common.Office.Interface.Word;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Exceptions;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using Unity;
using MessageSeverity = VELTATIA.TRS.Common.Data.Interface.Enums.MessageSeverity;
using IDocument = VELTATIA.TRS.Common.Office.Interface.Word.IDocument;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Helpers
{
    /// <summary>
    /// The TableGeneratorOffice class provides the entrypoint for table generation
    /// </summary>    
    public class TableGeneratorOffice : TableGenerator, ITableGeneratorStrategy, ITableGenerator
    {
        private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #region Public Properties

        [Dependency]
        public Func<WordMLDocument> CreateWordMLDocument { get; set; }

        [Dependency]
        public Func<WordDocumentConverter> CreateWordDocumentConverter { get; set; }

        [Dependency]
        public Func<IApp> CreateWordApplication { get; set; }

        private IApp _wordApplication { get; set; }
        protected IApp WordApplication
        {
            get
            {
                // The application is created lazily from the factory. Setting it to null makes the
                // next access create a new instance.
                if (_wordApplication == null && CreateWordApplication != null)
                {
                    _wordApplication = CreateWordApplication();
                }

                return _wordApplication;
            }
            set { _wordApplication = value; }
        }

        /// <summary>
        /// Gets or sets TableTemplate
        /// </summary>
        public IDocument TableTemplate { get; set; }

        #endregion Public Properties

        #region Class Variables

        /// <summary>
        /// defines a tab stop
        /// </summary>
        protected bool _tabLead = false;

        #endregion Class Variables

        #region Constructor and Destructor

        /// <summary>
        /// constructor
        /// </summary>
        public TableGeneratorOffice()
        {
        }

        /// <summary>
        /// desctor for cleanup
        /// </summary>
        ~TableGeneratorOffice()
        {
            Dispose();
        }

        #endregion Constructor and Destructor

        #region Public Methods

        /// <summary>
        /// Gets the value of the _tabLead var. If true, then returns a string with a tab
        /// </summary>
        public string TabLead
        {
            get
            {
                // When the template's tab stops call for a leading tab, each row's text is
                // prefixed with one tab character.
                if (_tabLead)
                {
                    return "\t";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Opens the XML/Word format of the table template.  This is the primary template that is used to create a table.
        /// </summary>
        /// <param name="template">String path of the template to open</param>
        public void OpenTemplate(string template)
        {
            try
            {
                if (WordApplication == null) { }
                TableTemplate = WordApplication.Open(template, false);
            }
            catch (Exception e)
            {
                string msg = "An unknown exception occurred while trying to open file {0}. \n\nException:{1}";
                msg = String.Format(msg, template, e.ToString());
                UpdateStatusAndLog(msg, MessageSeverity.ERROR, true);

                throw;
            }

        }

        /// <summary>
        /// Saves the XML/Word format of the table template.
        /// </summary>
        public void SaveTemplate(string saveAsName)
        {
            try
            {
                TableTemplate.SaveAs(saveAsName);
            }
            catch (Exception e)
            {
                string msg = "An unknown exception occurred while trying to save file to {0}.\n\nException:{1}";
                msg = String.Format(msg, saveAsName, e.ToString());
                UpdateStatusAndLog(msg, MessageSeverity.ERROR, true);

                throw;
            }
        }


        private IDocument OpenDocument(string documentPath)
        {
            try
            {
                IDocument doc = WordApplication.Open(documentPath, true);

                if (doc == null)
                {
                    string msg = "The word file {0} is not found or is inaccessible. Please check that it exists and that your user has the appropriate permissions to access this folder.";
                    msg = string.Format(msg, documentPath);

                    UpdateStatusAndLog(msg, MessageSeverity.ERROR, true);
                    // On a null document the Word application is still released. The caller treats
                    // the null return as failure.
                    CloseAndReleaseDocument(doc);
                }

                return doc;
            }
            catch (Exception ex)
            {
                string msg = "The word file {0} is not found or is inaccessible. Please check that it exists and that your user has the appropriate permissions to access this folder.\n\nException:{1}";
                msg = string.Format(msg, documentPath, ex.ToString());

                UpdateStatusAndLog(msg, MessageSeverity.ERROR, true);

                return null;
            }
        }

        private void CloseAndReleaseTableTemplate()
        {
            if (TableTemplate != null)
            {
                TableTemplate.Close();
            }

            WordApplication.Dispose();

            TableTemplate = null;
            WordApplication = null;
        }

        /// <summary>
        /// This also disposes the Word application, so the next access of WordApplication starts a
        /// new one.
        /// </summary>
        private void CloseAndReleaseDocument(IDocument doc)
        {
            if (doc != null)
            {
                doc.Close();
                doc = null;
            }

            if (WordApplication != null)
            {
                WordApplication.Dispose();
                WordApplication = null;
            }
        }

        /// <summary>
        /// Determines the dominant Tab Stop for the template provided and establishes 
        /// this as the default TAB STOP for generation. 
        /// </summary>
        private void SetTabStops()
        {
            ITable tab = TableTemplate.GetTable(0);
            _tabLead = tab.SetTabStops();
        }

        /// <summary>
        /// Provides the method to determined the Font Names, Sizes and special
        /// characteristics (bold, italics, color, underline) of the XML document
        /// so that an XSLT transform can be completed.
        /// </summary>
        /// <returns>ListDictionary of the levels and their corresponding styles</returns>
        private ListDictionary GetFontLevelsFromTemplate()
        {
            ListDictionary dict = new ListDictionary();
            string msg;
            string stylePrefix = GetStylePrefix();

            // When the "fontSubstitutionTable" section is absent, font names pass through
            // unchanged. An empty replacement value is ignored as well.
            NameValueCollection fontOverrides = ConfigurationManager.GetSection("fontSubstitutionTable") as NameValueCollection;

            //iterate through all the styles in the document
            for (int i = 0; i < TableTemplate.StyleCount; i++)
            {
                IStyle style = TableTemplate.GetStyle(i);
                string styleName = style.Name.Trim();

                //This style only deals with the initial level specific table styles.  These are of the form: TABLE-XX where XX = "1", "2" or "1 2"
                //and stylePrefix = TABLE-.  Also it is necessary for their font to be updated, because all the initial table styles filter
                //down to this font style level.  So, this is a bit problematic, because for it to to not parse out the default XX's, another condition
                //is necessary.  For this, all that needs to be done is the font name and style levels be appended to the end of the Style.Name for the 
                //initial table styles, nothing else should be added.  This currently occurs.  I cannot figure out a good way to clean this up given the
                //capabilities of Word and its COM structure.
                if (styleName.StartsWith(stylePrefix))
                {
                    // With prefix P, a style named P followed by "1 2" yields the levels "1 2".
                    // Each level becomes a key pointing to the same styleInfo instance.
                    string levels = styleName.Substring(stylePrefix.Length).Trim();

                    //The validateLevels function checks to make sure the levels specified are of a certain form: XX, XX-YY with a space as the delimiter
                    //If the levels are of a different form, the levels are thrown out, if they are properly formatted, they are opened and parsed further
                    if (!ValidateLevels(levels, ' '))
                    {
                        msg = "The levels {0} specified for the style {1} were not formatted properly. This style will not be applied to the table, the default font found in the first cell of the template will be used instead.";
                        msg = string.Format(msg, levels, styleName);
                        UpdateStatusAndLog(msg, MessageSeverity.WARN, true);

                        continue;
                    }

                    //this string parser instance is used to get a list of the levels from the string that was just validated as being well-formatted
                    IStringParser parser = this.GetStringParser();

                    //converts hte string into an arraylist and checks to make sure the information is valid.
                    ArrayList levelslist = parser.ParseLevelStringWithSpaces(levels);
                    if (levelslist == null)
                    {
                        //the parser function had a bad time so it returned null
                        msg = "There was an error processing the given font levels for style {0}. Please ";
                        msg += "double check the level strings for these and try again.  This style will not be used.";
                        msg = string.Format(msg, styleName); ;
                        UpdateStatusAndLog(msg, MessageSeverity.WARN, true);
                    }
                    else if (levelslist.Count == 0)
                    {
                        //somehow the parser function found the format okay, but didn't find any levels.  Problem!
                        msg = "There were no level numbers found in style named {0}.  A style must specify the levels which to apply it to. This style will not be applied to the table, the default font found in the first cell of the template will be used instead.";
                        msg = string.Format(msg, styleName);
                        UpdateStatusAndLog(msg, MessageSeverity.WARN, true);
                    }
                    else
                    {
                        //info about the style is stored in the font dictionary below
                        ListDictionary styleInfo = new ListDictionary();
                        styleInfo.Add(XmlAttrWordStyle, style.Name);

                        // FIX DVK5JSGK: remap names since font names in template are different than the ones used by ICS2
                        string fontName = style.Font.Name;
                        if (fontOverrides != null)
                        {
                            string fontReplacement = fontOverrides[fontName];
                            if (!VELTATIA.TRS.Common.Utility.Helper.StringHelper.IsNullOrEmpty(fontReplacement, true))
                            {
                                fontName = fontReplacement;
                            }
                        }
                        styleInfo.Add(XmlAttrFontFamily, fontName);

                        styleInfo.Add(XmlAttrFontSize, style.Font.Size);
                        styleInfo.Add(XmlAttrFontBold, style.Font.Bold);
                        styleInfo.Add(XmlAttrFontItalic, style.Font.Italic);
                        styleInfo.Add(XmlAttrFontUnderline, style.Font.Underline);
                        styleInfo.Add(XmlAttrFontColor, style.Font.Color);

                        foreach (object lev in levelslist)
                        {
                            string levString = Convert.ToString(lev, CultureInfo.InvariantCulture);
                            // ListDictionary.Add throws on a duplicate key. Two template styles
                            // naming the same level therefore abort font collection.
                            dict.Add(int.Parse(levString, CultureInfo.InvariantCulture), styleInfo);
                        }
                    }

                }
            }



            //finds the default font of the table template.  This is the font of the last row's (body) first cell ([1,j]).
            IStyle defstyle = TableTemplate.GetTable(0).GetRow(1).GetCell(0).Style;

            // The default style comes from the first cell of the body row (row 1). It is stored
            // under the string key "default", alongside the integer level keys.
            ListDictionary defstyleInfo = new ListDictionary();
            defstyleInfo.Add(XmlAttrWordStyle, defstyle.Name);
            // FIX DVK5JSGK: remap names since font names in template are different than the ones used by ICS2
            string defFontName = defstyle.Font.Name;
            if (fontOverrides != null)
            {
                string fontReplacement = fontOverrides[defFontName];
                if (!VELTATIA.TRS.Common.Utility.Helper.StringHelper.IsNullOrEmpty(fontReplacement, true))
                {
                    defFontName = fontReplacement;
                }
            }
            defstyleInfo.Add(XmlAttrFontFamily, defFontName);

            defstyleInfo.Add(XmlAttrFontSize, defstyle.Font.Size);
            defstyleInfo.Add(XmlAttrFontBold, defstyle.Font.Bold);
            defstyleInfo.Add(XmlAttrFontItalic, defstyle.Font.Italic);
            defstyleInfo.Add(XmlAttrFontUnderline, defstyle.Font.Underline);
            defstyleInfo.Add(XmlAttrFontColor, defstyle.Font.Color);

            dict.Add("default", defstyleInfo);

            return dict;
        }

        private void StoreXmlInTable(XmlDocument xDoc)
        {
            // The table XML is written as a hidden 4-point paragraph after the table, prefixed
            // with XmlInformationID. RetrieveXmlFromWord finds it by that prefix in the last
            // paragraph.
            IParagraph p = WordApplication.ActiveDocument.AddNewParagraph();
            p.Text = XmlInformationID + xDoc.InnerXml;

            IFont font = p.Font;
            font.Size = 4;
            font.Hidden = true;
        }

        private XmlDocument RetrieveXmlFromWord(IDocument doc)
        {
            // The XML is expected in the last paragraph of the document, because StoreXmlInTable
            // appends it there. Nothing may be added after it before saving.
            IParagraph p = doc.GetParagraph(doc.ParagraphCount - 1);

            string raw = GetText(p);

            if (!raw.StartsWith(XmlInformationID))
            {
                UpdateStatusAndLog("The table information was not found for this table.  Table might have been corrupted. Please regenerate the table and try again.", MessageSeverity.ERROR, true);
                return null;
            }

            //Removes trailing line character copied from the bottom of the file.
            try
            {
                // The paragraph is emptied in the opened document that is exported to PDF
                // afterwards, so the exported PDF doesn't carry it. A failure here is only logged;
                // parsing continues from the copy already read into raw.
                p.Text = "";
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }


            //removes the word id from the text.
            raw = raw.Remove(0, XmlInformationID.Length);

            XmlDocument xdoc = new XmlDocument();
            // Malformed XML throws here. GeneratePDFTable catches it and reports the conversion as
            // failed.
            xdoc.LoadXml(raw.Trim());

            return xdoc;

        }

        private string GetText(IParagraph paragraph)
        {
            try
            {
                if (paragraph == null)
                    throw new ArgumentNullException("paragraph");

                string raw = paragraph.GetRawText();

                string rawCopy = raw;

                //if this condition is true, it means the bookmark was found, so we should remove 
                //it for later comparison
                int xrefIdx = rawCopy.LastIndexOf(XmlElemVelvovoTableXrefs);
                if (xrefIdx >= 0)
                {
                    // The cut keeps text up to the last occurrence of the root element name plus
                    // one character, which drops anything Word appends after it, such as a
                    // trailing paragraph mark. If the name isn't present the raw text is returned
                    // unchanged.
                    rawCopy = rawCopy.Substring(0, xrefIdx + XmlElemVelvovoTableXrefs.Length + 1);
                }

                return rawCopy;

            }
            catch (COMException e)
            {
                Log.Error(e);
                return null;
            }

        }

        /// <summary>
        /// Resizes and normalizes the the template. This method only normalizes the 
        /// horizontal alignment, font family and font size of the table.  Thes features
        /// were chosen because they are supported by Word and iTextSharp. Paragraph
        /// justification is not normalized because the type is not supported. This method
        /// is called to ensure that the table rows are generated evenly everytime.
        /// The table must be open for this method to work
        /// </summary>
        private void NormalizeWordTemplate(bool showInfo)
        {
            ITable table = TableTemplate.GetTable(0);
            NormalizeWordTable(showInfo, table);
        }

        /// <summary>
        /// normalize a word table 
        /// </summary>
        private void NormalizeWordTable(bool showInfo, ITable table)
        {
            try
            {
                if (showInfo)
                {
                    string msg = "Publisher does not support table rows breaking across pages.  Disabling row breaks across pages.";
                    UpdateStatusAndLog(msg, MessageSeverity.WARN, true);

                    msg = "Publisher does not support paragraph spacing before/after in a table.  Setting those spacings to 0.";
                    UpdateStatusAndLog(msg, MessageSeverity.WARN, true);

                    msg = "Publisher does not support custom paragraph line spacing in a table.  Setting those spacings to single line.";
                    UpdateStatusAndLog(msg, MessageSeverity.WARN, true);
                }

                table.Normalize();
            }
            catch (COMException comException)
            {
                // The extra explanation is logged only for an out-of-range error on an auto-fit
                // table. The exception is rethrown in every case.
                if (table.AllowAutoFit && comException.Message.IndexOf("Value out of range") > -1)
                {
                    string msg = "An error occurred while normalizing templates.  Publisher has recognized that the table template itself has allow auto fit enabled for the row.  This has most likely caused the row to run off the printable page, causing an exception.  Please turn this feature off in your table template and run the generation job again.";
                    UpdateStatusAndLog(msg, MessageSeverity.ERROR, true);
                }

                throw comException;
            }

        }


        /// <summary>
        /// retrieves and calculates the height from a range
        /// </summary>
        private float GetRangeHeight(IRange range)
        {
            return range.GetRangeHeight();
        }





        /// <summary>
        /// Retrieves the row height from the cell provided by 
        /// calculating the number of correct word document
        /// lines using line spacing.
        /// </summary>
        public float GetRowHeightFromLines(ITableCell cell)
        {
            try
            {
                IRange cellrange = cell.Range;
                // This drops the last character of the cell range, Word's end-of-cell mark, so it
                // isn't counted when lines are measured.
                cellrange.End -= 1;

                int lines = cellrange.GetStaticLines();

                // An empty cell still occupies one line.
                if (lines == 0)
                {
                    lines = 1;
                }

                try
                {
                    float lineheight = cell.Font.Size * lines;

                    if (lines == 1)
                    {
                        // single line rows have an exact height,
                        // so no adjustment is necessary.
                        return lineheight;
                    }

                    // Spacing is added once per gap between lines. For example, a 10 pt font over
                    // 3 lines gives 30, and with a LineSpacingHeight of 12 it adds 12 / 6 * 2 = 4,
                    // for 34.
                    float spaceheight = cellrange.LineSpacingHeight / 6;
                    spaceheight *= (lines - 1);

                    return lineheight + spaceheight;
                }
                catch (Exception e)
                {
                    string msg = "Exception occurred trying to get cell font size. Exception: {0}";
                    msg = string.Format(msg, e.ToString());

                    UpdateStatusAndLog(msg, MessageSeverity.WARN, false);

                    return cellrange.LinesToPoints(lines);
                }
            }
            catch (Exception e)
            {
                string msg = "Exception occurred trying to get cell lines to calculate row height. Exception: {0}";
                msg = string.Format(msg, e.ToString());

                UpdateStatusAndLog(msg, MessageSeverity.WARN, false);

                // When the lines can't be read at all, a fixed height of 12 is returned and only a
                // warning is logged.
                return 12;
            }

        }

        /// <summary>
        /// Retrieves the height of the row with the index as provided by
        /// subtracting the top position of the row from the top position
        /// of the next row.
        /// </summary>
        /// <remarks>
        /// The last row in a table does not have a row after it to 
        /// subtract (distance from current row to bottom of table),
        /// therefore this method adds a blank row to provide the 
        /// distance to the bottom of the table.
        /// </remarks>
        public float GetRowHeight(ITable table, int rowIndex)
        {
            float height = 0f;

            try
            {
                ITableRow row1 = table.GetRow(rowIndex);
                IRange row2Range = null;
                ITableRow tempRow = null;

                // Last row must use a copy of the current row
                // as row2 in order to find the distance from
                // last row to bottom of table
                if (rowIndex == (table.RowCount - 1))
                {
                    // Add a temporary row
                    tempRow = table.AddRow(null);
                    row2Range = tempRow.Range;
                }
                else
                {
                    row2Range = table.GetRow(rowIndex + 1).Range;
                }

                // Distance from row 1 to top of page
                float r1top = row1.Range.GetVerticalPositionRelativeToPage();

                // Distance from row 2 to top of page
                float r2top = row2Range.GetVerticalPositionRelativeToPage();

                // Row 2 is above row 1
                if (r1top > r2top)
                {
                    // When the next row sits higher on the page than this one, it has moved to a
                    // later page. A copy of this row is appended and measured instead.
                    if (tempRow == null)
                        // Add a temporary row
                        tempRow = table.AddRow(row1);

                    r2top = tempRow.Range.GetVerticalPositionRelativeToPage();
                }

                if (r1top < r2top)
                {
                    // Rows are on the same page. Height is just the 
                    // difference in the top
                    height = r2top - r1top;
                }
                else
                {
                    // Rows cross a page break. Height is the distance 
                    // to the bottom of the page plus the distance from
                    // r2 top to the top of the page (printable area).
                    // Add the page height (full), subtract the top
                    // margin, bottom margin and row 1 top.
                    IPageSetup ps = row1.Range.PageSetup;

                    // This is the remaining printable height below row 1 on its page plus row 2's
                    // offset on the next page.
                    float height1 = ps.PageHeight - ps.TopMargin - ps.BottomMargin - r1top;

                    float height2 = r2top;
                    height = height1 + height2;
                }

                // The temporary row is removed again so the measured table keeps its row count.
                // Later row indexes depend on this.
                if (tempRow != null)
                    // Remove the temporary row
                    table.DeleteRow(tempRow);

                _log.DebugFormat("Row [{0}] Height={1}: top={2}, bottom={3}", rowIndex, height, r1top, r2top);
            }
            catch (Exception e)
            {
                _log.Error(e.Message + e.StackTrace);
                throw e;
            }

            return height;

        }

        /// <summary>
        /// Provides the conversion methods to create a WordML document
        /// and then create a WordMLDocument object from the WordML
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        internal WordMLDocument GetWordMLDocFromPath(string filePath)
        {
            WordDocumentConverter converter = CreateWordDocumentConverter();
            string path = converter.ConvertToXml(filePath);

            XmlDocument xdoc = new XmlDocument();

            // The loop allows up to 61 load attempts with a one-second sleep after each failure. A
            // failure on attempt index 60 throws instead of sleeping.
            for (int i = 0; i <= 60; i++)
            {
                try
                {
                    xdoc.Load(path);
                }
                catch (Exception e)
                {
                    //there's a good chance that the WORD process is hanging on close.  This is a 
                    // failsafe mechanism to attempt to retry 60x totaling about 1 minute of time.
                    // if, by chance, this runs a using a lot of time, this failsafe might need to
                    // pare down the times used.
                    if (i == 60)
                    {
                        string msg = "Microsoft Word is hanging on close.  ";
                        msg += "Table could not be generated. Generation Failed.";
                        VELVOVOPublisherTableException exc = new VELVOVOPublisherTableException(msg);
                        throw exc;
                    }

                    TableGenerator.LogWriter.Write(e, MessageSeverity.DEBUG, "");
                    Thread.Sleep(1000);
                    continue;
                }

                break;
            }
            WordMLDocument wDoc = CreateWordMLDocument();
            wDoc.InitializeWordMLDocument(xdoc);
            return wDoc;
        }

        /// <summary>
        /// override to put a modified column and fonts on table
        /// </summary>
        /// <param name="entries">CollectionBase of the entries that will be traversed</param>
        /// <returns>returns boolean of whether the generation of the document occured successfully</returns>
        public virtual bool GenerateWordAndPDFTable(CollectionBase entries)
        {
            try
            {
                UpdateStatusAndLog("Opening Word Template", MessageSeverity.INFORMATIONAL, true);
                // The template must be open before validation, which reads its tables, rows and
                // columns.
                OpenTemplate(TableGenerator.TemplatePath);
                HandleProcessCancellation();

                UpdateStatusAndLog("Validating Template and Table Settings", MessageSeverity.INFORMATIONAL, true);
                ValidateTableSettings(TableGenerator.CurrentNode.TableContent.BookmarkLevels, entries);
                HandleProcessCancellation();

                UpdateStatusAndLog("Normalizing Word Template options", MessageSeverity.INFORMATIONAL, true);
                NormalizeWordTemplate(true);
                HandleProcessCancellation();

                UpdateStatusAndLog("Table/Template settings validated", MessageSeverity.INFORMATIONAL, true);

                UpdateStatusAndLog("Retrieving all levels for fonts", MessageSeverity.INFORMATIONAL, true);
                // Font levels are read after normalization, so styles are taken from the
                // normalized template.
                TableGenerator._fontLevels = GetFontLevelsFromTemplate();
                HandleProcessCancellation();

                UpdateStatusAndLog("Setting Tab Stops for Template", MessageSeverity.INFORMATIONAL, true);
                // Tab stops must be set before GetTableInfo, which passes TabLead into the row
                // text.
                SetTabStops();
                HandleProcessCancellation();

                UpdateStatusAndLog("Retrieving table information", MessageSeverity.INFORMATIONAL, true);
                XmlDocument tableInfo = GetTableInfo(entries);
                HandleProcessCancellation();

                UpdateStatusAndLog("Creating table from retrieved information", MessageSeverity.INFORMATIONAL, true);
                // Rows are added after the table info is built, because row ids are written into
                // that XML here. StoreXmlInTable must come after this step so the stored XML
                // carries them.
                AddRowsToTable(tableInfo);
                HandleProcessCancellation();

                UpdateStatusAndLog("Storing XML Information", MessageSeverity.INFORMATIONAL, true);
                StoreXmlInTable(tableInfo);
                HandleProcessCancellation();


                UpdateStatusAndLog("Saving Word Table", MessageSeverity.INFORMATIONAL, true);
                SaveTemplate(TableGenerator.WordFilePath);
                UpdateStatusAndLog("Word Table Saved", MessageSeverity.INFORMATIONAL, true);


                // When no PDF path is set, only the Word table is produced.
                if (TableGenerator.PdfFilePath.Length > 0)
                {

                    // The template and the Word application are released before conversion.
                    // GeneratePDFTable reopens the saved Word file, and the lazy getter creates a
                    // new application.
                    CloseAndReleaseTableTemplate();

                    UpdateStatusAndLog("Starting PDF Conversion Process", MessageSeverity.INFORMATIONAL, true);

                    if (!GeneratePDFTable())
                    {
                        UpdateStatusAndLog("Unable to convert Word table to PDF. Conversion Failed.", MessageSeverity.ERROR, true);
                        return false;
                    }

                    UpdateStatusAndLog("Table has been converted to PDF.", MessageSeverity.INFORMATIONAL, true);
                }
            }
            catch (ThreadAbortException) { return false; }

            catch (VELVOVOPublisherTableException exc)
            {
                UpdateStatusAndLog(exc.Message, MessageSeverity.ERROR, true);
                return false;
            }
            catch (Exception e)
            {
                string msg = "An exception occurred while trying to generate the Table. Generation failed.\n\nException:{0}";
                msg = string.Format(msg, e.ToString());
                UpdateStatusAndLog(msg, MessageSeverity.ERROR, true);

                return false;
            }
            finally
            {
                CloseAndReleaseTableTemplate();
            }

            return true;
        }

        /// <summary>
        /// override to generate a pdf from a word table
        /// </summary>
        /// <returns></returns>
        public virtual bool GeneratePDFTable()
        {
            string msg;

            IDocument doc = null;
            try
            {
                if (!File.Exists(TableGenerator.WordFilePath))
                {
                    msg = "Word file {0} specified for conversion to PDF was not found. Please re-generate the word table and try again.";
                    msg = string.Format(msg, TableGenerator.WordFilePath);

                    UpdateStatusAndLog(msg, MessageSeverity.ERROR, true);
                    return false;
                }

                UpdateStatusAndLog("Retrieving XML formatted Word Document", MessageSeverity.INFORMATIONAL, true);
                WordMLDocument wDoc = GetWordMLDocFromPath(TableGenerator.WordFilePath);

                UpdateStatusAndLog("Opening Word Table", MessageSeverity.INFORMATIONAL, true);
                doc = OpenDocument(TableGenerator.WordFilePath);
                if (doc == null) { return false; }

                UpdateStatusAndLog("Retrieving Table Information", MessageSeverity.INFORMATIONAL, true);
                XmlDocument tableInfo = RetrieveXmlFromWord(doc);

                if (tableInfo == null || !FinalizeXmlInformation(ref tableInfo, doc, wDoc))
                {
                    return false;
                }

                UpdateStatusAndLog("Printing Word Table to PDF", MessageSeverity.INFORMATIONAL, true);
                if (!ConvertToPdf(doc, TableGenerator.PdfFilePath))
                {
                    return false;
                }

                UpdateStatusAndLog("Saving Table Information", MessageSeverity.INFORMATIONAL, true);
                SetXrefAsDocInfo(TableGenerator.PdfFilePath, tableInfo);
            }
            catch (ThreadAbortException) { return false; }
            catch (Exception e)
            {
                msg = "An exception occurred while trying to convert this Table to PDF. Render Failed.\n\n Exception:{0}";
                msg = string.Format(msg, e.ToString());

                UpdateStatusAndLog(msg, MessageSeverity.ERROR, true);
                return false;
            }
            finally
            {
                CloseAndReleaseDocument(doc);
            }

            return true;
        }

        private void AddRowsToTable(XmlDocument tableInfo)
        {
            ConfigRetrievalHelper confHelper = new ConfigRetrievalHelper();
            // The XML-based path is the default. Setting "DoNotUseTablePerformanceEnhancement" to
            // true switches to row-by-row insertion through Word.
            if (confHelper.GetBooleanConfig("DoNotUseTablePerformanceEnhancement", false))
                AddRowsToTableOld(tableInfo);
            else
                AddRowsToTableXml(tableInfo);
        }

        /// <summary>
        /// used to do the following: saves current template(1), convert to xml doc(2), reload xml doc (3), add rows (4), normalize template (5)
        /// the theory is that to insert rows through xml it can be modified and saved faster (once) and then loaded back into word and normalized
        /// </summary>
        /// <param name="tableInfo"></param>
        private void AddRowsToTableXml(XmlDocument tableInfo)
        {
            string msg;

            try
            {
                XmlNode tablerows = tableInfo.DocumentElement.SelectSingleNode(".//" + XmlAttrRows);
                XmlNodeList tablecols = tableInfo.SelectNodes(".//" + XmlAttrColumns);
                float pad = TableTemplate.GetTable(0).GetRow(1).GetCell(0).LeftPadding;

                UpdateStatusAndLog("Converting Word Template to XML.", MessageSeverity.INFORMATIONAL, true);

                // The template is closed and the Word application released before converting, so
                // the converter works from the file on disk. Any edits made to the open template
                // before this point are lost unless saved.
                CloseAndReleaseTableTemplate();

                WordDocumentConverter wordConverter = CreateWordDocumentConverter();
                string path = wordConverter.ConvertToXml(TableGenerator.TemplatePath);

                // The loop allows up to 61 load attempts with a one-second sleep between failures,
                // about 60 seconds in all. Only a failure on the last attempt raises the table
                // exception; earlier failures are logged at debug level.
                XmlDocument xdoc = new XmlDocument();

                //For some reason, Microsoft Word likes to hang every once in a while, when the file is loaded.
                for (int i = 0; i <= 60; i++)
                {
                    try
                    {
                        xdoc.Load(path);
                    }
                    catch (Exception e)
                    {
                        //there's a good chance that the WORD process is hanging on close.  This is a 
                        // failsafe mechanism to attempt to retry 60x totaling about 1 minute of time.
                        // if, by chance, this runs a using a lot of time, this failsafe might need to
                        // pare down the times used.
                        if (i == 60)
                        {
                            string exmsg = "Microsoft Word is hanging on close.  ";
                            exmsg += "Table could not be generated. Generation Failed.";
                            VELVOVOPublisherTableException exc = new VELVOVOPublisherTableException(exmsg);
                            throw exc;
                        }

                        TableGenerator.LogWriter.Write(e, MessageSeverity.DEBUG, "");
                        Thread.Sleep(1000);
                        continue;
                    }

                    break;
                }

                UpdateStatusAndLog("Word Template converted to XML. Populating Table.", MessageSeverity.INFORMATIONAL, true);

                WordMLDocument wDoc = CreateWordMLDocument();
                wDoc.InitializeWordMLDocument(xdoc);

                //TABLE 0, ROW 1, a CloneNode with all the information is stroed here because, saving a new one each time is extremely costly, as content grows
                WordMLTableNode wTab = wDoc.Tables[0];
                WordMLTableRowNode wTabRow1 = wTab.Rows[1];
                // The clone is taken before the first entry is written into row 1. Every appended
                // row therefore copies the template's empty body row, not the first filled one.
                XmlNode wTabRow1c = wTabRow1.Node.CloneNode(true);
                bool w1 = true;

                for (int r = 0; r < tablerows.ChildNodes.Count; r++)
                {
                    XmlNode row = tablerows.ChildNodes[r];

                    // The row id (prefix plus zero-based index) is written both into this XML row
                    // and into the hidden last cell. FinalizeXmlInformation uses it to match
                    // measured Word rows back to XML rows.
                    XmlAttribute rowAtt = row.OwnerDocument.CreateAttribute(XmlAttrRowId);
                    rowAtt.Value = RowIdPrefix + r;
                    row.Attributes.Append(rowAtt);

                    // The first entry reuses the template's body row and every later entry appends
                    // a fresh clone. With n entries the table ends with 1 header row and n body
                    // rows.
                    WordMLTableRowNode wRow = w1 ? wTabRow1 : wTab.AddNewRow(wTabRow1c.CloneNode(true));
                    w1 = false;

                    WordMLTableCellNode wCol1 = wRow.Cells[0];
                    float indexpad = new ConvertHelper().ToFloat(row.Attributes[XmlAttrLeftPadding].Value);
                    // The cell padding is in points but WordML expects twips, at 20 twips per
                    // point. For example, a template pad of 5.4 plus an entry pad of 10 gives 15.4
                    // pt, stored as "308".
                    string leftPadTwps = Convert.ToString(20 * (pad + indexpad), CultureInfo.InvariantCulture);
                    string cellHalign = tablecols[0].ChildNodes[0].Attributes[XmlAttrCellHorizAlign].Value;

                    string rowtext = XmlCharacterWhitelist(row.Attributes[XmlAttrRowText].Value);

                    wCol1.CellText = rowtext;
                    string styleName = row.Attributes[XmlAttrWordStyle].Value.ToLower();
                    // StyleIdList is looked up with the lower-cased name. If the whole name isn't
                    // found, each comma-separated part is tried in order and the first match wins.
                    object styleID = wDoc.StyleIdList[styleName];
                    if (styleID != null)
                    {
                        wCol1.ParagraphNode.Properties.Style.Value = Convert.ToString(styleID, CultureInfo.InvariantCulture);
                    }
                    else if (styleName.IndexOf(",") > -1)
                    {
                        //try each of the comma separated style names
                        string[] styles = styleName.Split(',');
                        foreach (string style in styles)
                        {
                            styleID = wDoc.StyleIdList[style];
                            if (styleID != null)
                            {
                                wCol1.ParagraphNode.Properties.Style.Value = Convert.ToString(styleID, CultureInfo.InvariantCulture);
                                break;
                            }
                        }
                    }

                    // When no style id matched, the row keeps whatever style the cloned row had
                    // and only a warning is raised. Generation continues.
                    if (styleID == null)
                    {
                        msg = "There was an error updating the styles for table entry {0}. ";
                        if (!StringHelper.IsNullOrEmpty(styleName, false)) msg += string.Format("The style name that couldn't be set was \"{0}\". ", styleName);
                        msg += "Styles might not be properly formatted in output.";
                        msg = string.Format(msg, wCol1.CellText);

                        UpdateStatusAndLog(msg, MessageSeverity.WARN, true);
                    }

                    wCol1.Properties.Padding.Left.Width = leftPadTwps;
                    wCol1.ParagraphNode.Properties.Justification.Value = GetHorizAlignmentString(Convert.ToInt16(cellHalign, CultureInfo.InvariantCulture));

                    //Column 2 hidden info
                    WordMLTableCellNode wCol2 = wRow.Cells[wRow.Cells.Length - 1];

                    // The hidden cell gets the style name as given, not the looked-up id, and only
                    // when a style id was found.
                    if (styleID != null)
                    {
                        wCol2.ParagraphNode.Properties.Style.Value = row.Attributes[XmlAttrWordStyle].Value;
                    }

                    wCol2.CellText = Convert.ToString(RowIdPrefix + Convert.ToString(r, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                    wCol2.Visible = false;

                    HandleProcessCancellation();
                }

                // The populated WordML overwrites the converted file at the same path. That file,
                // not TemplatePath, is what is reopened below.
                xdoc.Save(path);

                UpdateStatusAndLog("Word Table populated, saving information.", MessageSeverity.INFORMATIONAL, true);


                // From here on TableTemplate is the reopened populated document. StoreXmlInTable
                // and SaveTemplate act on it through the active document. Normalization runs
                // without the warnings, which were already shown during the first normalization.
                OpenTemplate(path);
                NormalizeWordTemplate(false);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                msg = "There was an exception while populating the table.";
                VELVOVOPublisherTableException exc = new VELVOVOPublisherTableException(msg, e);
                throw exc;
            }
        }

        private void AddRowsToTableOld(XmlDocument tableInfo)
        {
            string msg;

            try
            {
                XmlNode tablerows = tableInfo.DocumentElement.SelectSingleNode(".//" + XmlAttrRows);

                XmlNodeList tablecols = tableInfo.SelectNodes(".//" + XmlAttrColumns);

                bool useRow1 = true;

                ITable tab = TableTemplate.GetTable(0);
                float pad = tab.GetRow(1).GetCell(0).LeftPadding;

                for (int r = 0; r < tablerows.ChildNodes.Count; r++)
                {
                    XmlNode row = tablerows.ChildNodes[r];
                    XmlAttribute rowAtt = row.OwnerDocument.CreateAttribute(XmlAttrRowId);
                    rowAtt.Value = RowIdPrefix + r;
                    row.Attributes.Append(rowAtt);


                    // As in the XML path, the first entry fills the template's body row and every
                    // later entry appends a row.
                    ITableRow tabrow = useRow1 ? tab.GetRow(1) : tab.AddRow(null);
                    useRow1 = false;

                    // Specify the style name. This style 
                    // will be applied to the entire row.
                    string styleName = row.Attributes[XmlAttrWordStyle].Value;
                    // Here the style name is looked up as given, without lower-casing.
                    IStyle style = TableTemplate.GetStyleByName(styleName);
                    tabrow.SetStyle(style);

                    // Column 1 contains the text
                    ITableCell col1 = tabrow.GetCell(0);

                    // Padding is set directly in points here, unlike the twip string used by the
                    // XML path.
                    col1.LeftPadding = pad + (new ConvertHelper().ToFloat(row.Attributes[XmlAttrLeftPadding].Value));

                    col1.HorizontalAlignment = Convert.ToInt32(tablecols[0].ChildNodes[0].Attributes[XmlAttrCellHorizAlign].Value);
                    col1.VerticalAlignment = Convert.ToInt32(tablecols[0].ChildNodes[0].Attributes[XmlAttrCellVertAlign].Value);

                    col1.Text = row.Attributes[XmlAttrRowText].Value;

                    // Column 2 contains a hidden text of the row Id
                    // used to draw the red lines on the matching rows
                    // in the table
                    ITableCell col2 = tabrow.GetCell(tabrow.CellCount - 1);
                    // The hidden last cell holds the same row id as the XML row, and
                    // FinalizeXmlInformation uses it for matching.
                    col2.Text = RowIdPrefix + Convert.ToString(r, CultureInfo.InvariantCulture);
                    col2.Font.Hidden = true;

                    HandleProcessCancellation();
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                msg = "There was an exception while populating the table.";
                VELVOVOPublisherTableException exc = new VELVOVOPublisherTableException(msg, e);
                throw exc;
            }
        }

        protected bool ConvertToPdf(IDocument document, string outputPath)
        {
            try
            {
                // The document is exported with Word's "PDF" format to the given path. Any export
                // error is reported and turned into false.
                document.Export(outputPath, "PDF");
            }
            catch (Exception e)
            {
                string msg = "An exception occurred while trying to convert this Table to PDF. Render Failed.\n\n Exception:{0}";
                msg = String.Format(msg, e.ToString());
                UpdateStatusAndLog(msg, MessageSeverity.ERROR, true);
                return false;
            }


            return true;
        }

        /// <summary>
        /// validate that the table passed in is okay
        /// </summary>
        protected void ValidateTemplate()
        {
            IDocument template = TableTemplate;

            try
            {
                string msg;

                if (template.TableCount == 0)
                {
                    msg = "There are no tables in this table template. Template did not pass validation.";
                    throw new VELVOVOPublisherTableException(msg);
                }

                if (template.TableCount > 1)
                {
                    msg = "There are too many tables in this table template.  Only 1 table should be present. Template did not pass validation.";
                    throw new VELVOVOPublisherTableException(msg);
                }

                ITable table = template.GetTable(0);

                // Row 0 is the header and row 1 is the body row. The rest of the class reads
                // GetRow(1) as the body pattern for padding, alignment, default font and cloning,
                // so the count must be exactly 2.
                if (table.RowCount != 2)
                {
                    msg = "There were not 2 rows in this table template.  A template should have 1 header row and 1 content row.";
                    throw new VELVOVOPublisherTableException(msg);
                }

                int colnum = table.ColumnCount;

                if (colnum < 2)
                {
                    msg = "There were less than two columns in the table.  A table should have at least two columns.";
                    throw new VELVOVOPublisherTableException(msg);
                }

                // The last column is the hidden row-id column, so each of the other colnum - 1
                // columns needs one segment of the format string, with segments split on "{CB}".
                // For example, 3 columns need 2 segments, such as "a{CB}b". A null format string
                // yields 0 segments, and since colnum is at least 2 it always fails this check.
                String[] formatStrings = (TableGenerator.CurrentNode.TableContent.Table.FormatString?.Replace("{CB}", "\n")?.Split('\n')) ?? new string[0];

                if (colnum - 1 != formatStrings.Length)
                {
                    msg = "The format string provided for this Table type does not have the amount of column breaks necessary for the number of columns in the specified Table Template.  This is not allowed for Table Generation.";
                    throw new VELVOVOPublisherTableException(msg);
                }

                for (int i = 0; i < table.RowCount; i++)
                {
                    ITableRow row = table.GetRow(i);

                    // Every row must match the column count, because column attributes are later
                    // stored per cell of a single row and indexed by column position.
                    if (row.CellCount != colnum)
                    {
                        msg = "This table does not have the same amount of columns for every row.  This is not allowed for Table Generation.";
                        throw new VELVOVOPublisherTableException(msg);
                    }
                }

                if (table.AllowAutoFit)
                {
                    msg = "This table currently has auto-fit enabled.  This could cause errors during the generation process of tables containing extremely long entries, causing them to fall outside the printable area of the page." +
                          "Please edit your word template to make sure table contents cannot run off the printable page area.";

                    UpdateStatusAndLog(msg, MessageSeverity.WARN, true);
                }
            }
            catch (VELVOVOPublisherTableException)
            {
                throw;
            }
            catch (Exception e)
            {
                string msg = "Unknown error while trying to validate template.";
                VELVOVOPublisherTableException exc = new VELVOVOPublisherTableException(msg, e);
                throw exc;
            }
        }

        /// <summary>
        /// Check the settings that have been provided to check for accuracies 
        /// and possible exceptions to be thrown.
        /// </summary>
        protected void ValidateTableSettings(string levels, CollectionBase entries)
        {
            string msg;

            //:DVK5JSGK: validate the template
            if (entries.Count == 0)
            {
                // An empty entry collection fails before the template is examined.
                msg = "There are no target nodes specified for this table Generation, therefore the table would be empty.";
                VELVOVOPublisherTableException exc = new VELVOVOPublisherTableException(msg);
                throw exc;
            }

            // A null or empty level string and "all" are accepted as they are. Anything else must
            // pass ValidateLevels with '-' as separator.
            if (!StringHelper.IsNullOrEmpty(levels, true) && levels != "all" && !ValidateLevels(levels, '-'))
            {
                msg = "The levels specified for the bookmarks were not formatted properly. Generation Failed.";
                VELVOVOPublisherTableException exc = new VELVOVOPublisherTableException(msg);
                throw exc;
            }

            ValidateTemplate();

        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Releases the table template and the Word application.
        /// </summary>
        public void Dispose()
        {
            CloseAndReleaseTableTemplate();
        }

        /// <summary>
        /// Finalizes the XML information once the table has been structured and
        /// saved to a word document.  Additional information is retrieved from
        /// the saved table object in order to finalize the table.  Methods in this
        /// function can use event senders to indicate when they have completed
        /// a task
        /// </summary>
        /// <param name="tableInfo"></param>
        /// <param name="doc"></param>
        /// <param name="wordMLDocument"></param>
        /// <returns></returns>
        private bool FinalizeXmlInformation(ref XmlDocument tableInfo, IDocument doc, WordMLDocument wordMLDocument)
        {
            try
            {
                ConfigRetrievalHelper confHelper = new ConfigRetrievalHelper();

                for (int ti = 0; ti < doc.TableCount; ti++)
                {
                    ITable wTable = doc.GetTable(ti);

                    //Retrieve all the rows
                    List<ITableRow> rows = new List<ITableRow>();

                    for (int i = 0; i < wTable.RowCount; i++)
                    {
                        rows.Add(wTable.GetRow(i));
                        HandleProcessCancellation();
                    }

                    //row used to measure the columns
                    ITableRow helperR = ti == 0 ? wTable.GetRow(1) : wTable.GetRow(0);

                    // On the first table row 0 is the header, so columns are measured on row 1.
                    // Any further tables are measured on their row 0.
                    List<ITableCell> helperRCells = new List<ITableCell>();

                    for (int i = 0; i < helperR.CellCount; i++)
                    {
                        ITableCell cell = helperR.GetCell(i);
                        helperRCells.Add(cell);
                        HandleProcessCancellation();
                    }

                    int colNum = wTable.ColumnCount;

                    // The saved document is normalized again before measuring, so heights reflect
                    // the same row-break and spacing settings used when the rows were generated.
                    NormalizeWordTable(false, wTable);

                    bool getpointforheight 
                        = confHelper.GetBooleanConfig("GenerateToc.UseGetPointForRowHeight", false);

                    bool coordsforheight
                        = confHelper.GetBooleanConfig("GenerateToc.UseCoordsForRowHeight", false);

                    object addsetting = confHelper.GetConfig("GenerateToc.AddForRepeatingRow");


                    // The flag from SetAddForRepeatingRowFlag is overridden only when this setting
                    // is present in configuration.
                    if (addsetting != null)
                        AddForRepeatingRow = Convert.ToBoolean(addsetting);

                    //Retrieve the cells in the last column (hidden row id column)
                    List<ITableCell> content = new List<ITableCell>();
                    // Content and text cells are gathered by column and then indexed by row
                    // position. This assumes one cell per row in both the first and last columns.
                    ITableColumn contColumn = wTable.GetColumn(colNum - 1);

                    for (int i = 0; i < contColumn.CellCount; i++)
                    {
                        ITableCell cell = contColumn.GetCell(i);
                        content.Add(cell);
                        HandleProcessCancellation();
                    }

                    //Retrieve the cells in the first column (text column)
                    List<ITableCell> rowIds = new List<ITableCell>();
                    ITableColumn idcolumn = wTable.GetColumn(0);

                    for (int i = 0; i < idcolumn.CellCount; i++)
                    {
                        ITableCell cell = idcolumn.GetCell(i);
                        rowIds.Add(cell);
                        HandleProcessCancellation();
                    }

                    bool repeatRowDone = false;
                    float beginRepeatingRowHeight = -1;
                    int rowInfo = -1;

                    for (int i = 0; i < wTable.RowCount; i++)
                    {
                        ITableRow wRow = wTable.GetRow(i);
                        // rowInfo advances with every Word row, including skipped ones, so it
                        // stays aligned with the WordML rows and both cell lists.
                        rowInfo++;
                        WordMLTableRowNode wTRow = wordMLDocument.Tables[ti].Rows[rowInfo];

                        //repeatable row skipping
                        if (rowInfo == 0 && AddForRepeatingRow)
                        {
                            // Only the first row can be a repeating header. Its height is kept for
                            // correcting the tops of rows on later pages.
                            if (wRow.IsRepeatingRow())
                            {
                                beginRepeatingRowHeight = GetFirstRowHeight(wTable, i);
                                repeatRowDone = true;
                            }
                        }

                        //determine what xml node to store the information in
                        ITableCell cRange = content[rowInfo];

                        // the last cell holds the hidden row id
                        WordMLTableCellNode node = wTRow.Cells[wTRow.Cells.Length - 1];

                        // Rows whose hidden cell doesn't start with RowIdPrefix, such as the
                        // header, are skipped without measurement.
                        string bookmarkName = node.CellText;

                        //if the bookmark string is not from us then let's not go any further
                        if (!bookmarkName.StartsWith(RowIdPrefix))
                            continue;

                        //retrieve the node to store the row xml information
                        string xpath = String.Format(".//*[@{0}='{1}']", XmlAttrRowId, bookmarkName);
                        // The XPath matches the row id attribute added in AddRowsToTable. If no
                        // node matches, rowNode is null and appending below throws, which makes
                        // this method return false.
                        XmlNode rowNode = tableInfo.SelectSingleNode(xpath);

                        double rowHeight;

                        //DOVA5X28
                        if (wTRow.HeightRule == WordTableRowHeightRule.Exact)
                        {
                            // WordML row heights are in twips, so dividing by 20 gives points. For
                            // example, 360 becomes 18.
                            rowHeight = wTRow.Height / 20;
                        }
                        else
                        {
                            if (getpointforheight)
                            {
                                cRange.ScrollIntoView(false);

                                // Height is read from the content cell's range.
                                rowHeight = GetRangeHeight(cRange.Range);
                            }
                            else if (coordsforheight)
                            {
                                cRange.ScrollIntoView(false);
                                // Height is the distance between row tops, measured on the Word
                                // table.
                                rowHeight = GetRowHeight(wTable, i);
                            }
                            else
                            {
                                // The default line-based estimate uses the text cell of the first
                                // column.
                                rowHeight = GetRowHeightFromLines(rowIds[rowInfo]);
                            }

                            if (wTRow.HeightRule == WordTableRowHeightRule.AtLeast
                                && rowHeight < (wTRow.Height / 20))
                            {
                                // With an at-least rule the stored minimum wins when the measured
                                // height is smaller.
                                rowHeight = (wTRow.Height / 20);
                            }

                        }


                        // Values are written with the invariant culture, so the decimal separator
                        // is always '.'.
                        XmlAttribute rowHeightAtt = tableInfo.CreateAttribute(XmlAttrRowHeight);
                        rowHeightAtt.Value = Convert.ToString(rowHeight, CultureInfo.InvariantCulture);
                        rowNode.Attributes.Append(rowHeightAtt);

                        // get the page, we need it for repeat row situations
                        XmlAttribute pageNum = tableInfo.CreateAttribute(XmlAttrPageNumber);
                        int page = cRange.GetActiveEndPageNumber();
                        pageNum.Value = Convert.ToString(page, CultureInfo.InvariantCulture);
                        rowNode.Attributes.Append(pageNum);

                        // get the top (but this will bee off if we are repeatrowing on the page
                        double top = cRange.Range.GetVerticalPositionRelativeToPage();
                        if (AddForRepeatingRow && page > 1 & repeatRowDone)
                        {
                            top += beginRepeatingRowHeight;
                        }

                        XmlAttribute rowTop = tableInfo.CreateAttribute(XmlAttrRowTop);
                        rowTop.Value = Convert.ToString(top, CultureInfo.InvariantCulture);
                        rowNode.Attributes.Append(rowTop);

                        //Update the result after some manipulation
                        rowNode.Attributes[XmlAttrRowText].Value = rowIds[rowInfo].Text;

                        HandleProcessCancellation();
                    }


                    // Then go through the cells
                    XmlNode colsNode = tableInfo.SelectSingleNode(".//" + XmlAttrColumns);
                    // left tracks the right edge of the previous column's content and prev its
                    // right padding.
                    double left = -1d;
                    double prev = -1d;
                    for (int i = 0; i < colNum; i++)
                    {
                        ITableCell cell = helperRCells[i];
                        XmlNode col = colsNode.ChildNodes[i];

                        double l;
                        if (i == 0)
                        {
                            l = GetFirstColLeftDistance(cell);
                            left = l;
                        }
                        else
                        {
                            // A column's content starts after the previous content edge plus the
                            // previous right padding and its own left padding. For example, with a
                            // first column at 72, width 100 and padding 5.4 on each side, the
                            // content width is 89.2, the edge is 161.2, and the next column's left
                            // is 161.2 + 5.4 + 5.4 = 172.
                            l = left + prev + cell.LeftPadding;
                            left = l;
                        }

                        // Width excludes both paddings, so it is the usable content width, not the
                        // cell width.
                        double w = cell.Width - (cell.RightPadding + cell.LeftPadding);

                        prev = cell.RightPadding;
                        left += w;


                        //Add XmlAttrColumn Left, Width, Vertical Alignment, Horizontal Alignment, Top & Bottom padding Data
                        XmlAttribute const_col = tableInfo.CreateAttribute(XmlAttrColumnLeft);
                        const_col.Value = Convert.ToString(l, CultureInfo.InvariantCulture);
                        col.Attributes.Append(const_col);


                        const_col = tableInfo.CreateAttribute(XmlAttrColumnWidth);
                        const_col.Value = Convert.ToString(w, CultureInfo.InvariantCulture);
                        col.Attributes.Append(const_col);


                        // DUW8JZQW: Add inner 2 point margin to cell padding using ColumnTop/BottomPad:
                        float columnTopPad = cell.TopPadding + 2;
                        float columnBottomPad = cell.BottomPadding + 2;


                        // Top and bottom padding each carry 2 extra points over the cell's own
                        // padding.
                        const_col = tableInfo.CreateAttribute(XmlAttrColumnTopPad);
                        const_col.Value = Convert.ToString(columnTopPad, CultureInfo.InvariantCulture);
                        col.Attributes.Append(const_col);

                        const_col = tableInfo.CreateAttribute(XmlAttrColumnBottomPad);
                        const_col.Value = Convert.ToString(columnBottomPad, CultureInfo.InvariantCulture);
                        col.Attributes.Append(const_col);

                        HandleProcessCancellation();
                    }
                }

                return true;
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                string msg = "There was an error while trying to finalize the xml information for the table. \n\nException:{0}";
                msg = string.Format(msg, e.ToString());
                UpdateStatusAndLog(msg, MessageSeverity.ERROR, true);

                return false;
            }


        }

        /// <summary>
        /// initialize the TableInfo XmlDocument element
        /// </summary>
        /// <returns></returns>
        private XmlDocument InitializeTableInfo(out XmlElement rowsNode)
        {
            //Initialize the XmlDocument that will be used to store the table Information
            XmlDocument tableInfo = new XmlDocument();

            XmlNode xdec = tableInfo.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            tableInfo.AppendChild(xdec);

            XmlElement rootElem = tableInfo.CreateElement(XmlElemVelvovoTableXrefs);
            tableInfo.AppendChild(rootElem);

            XmlElement colsNode = tableInfo.CreateElement(XmlAttrColumns);
            rootElem.AppendChild(colsNode);

            // Find columns/cells first
            ITable table = TableTemplate.GetTable(0);
            // Column alignments are read from the body row (index 1), with one child element per
            // cell.
            ITableRow headerRow = table.GetRow(1);
            for (int j = 0; j < headerRow.CellCount; j++)
            {
                ITableCell cell = headerRow.GetCell(j);
                int align = cell.HorizontalAlignment;
                int valign = cell.VerticalAlignment;

                // Children share the element name of their container. A descendant search by this
                // name returns the container first in document order, so index 0 is the container
                // and its ChildNodes are the columns.
                XmlElement col = tableInfo.CreateElement(XmlAttrColumns);
                colsNode.AppendChild(col);
                XmlAttribute att = tableInfo.CreateAttribute(XmlAttrCellVertAlign);
                att.Value = Convert.ToString(valign, CultureInfo.InvariantCulture);
                col.Attributes.Append(att);
                att = tableInfo.CreateAttribute(XmlAttrCellHorizAlign);
                att.Value = Convert.ToString(align, CultureInfo.InvariantCulture);
                col.Attributes.Append(att);

                HandleProcessCancellation();
            }

            rowsNode = tableInfo.CreateElement(XmlAttrRows);
            rootElem.AppendChild(rowsNode);

            return tableInfo;
        }

        /// <summary>
        /// Essentially converts the collectionbase object into xml nodes (collecte
        /// by the iterators).  Used to store the entries so that they can later be
        /// pushed to word for storage.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        private XmlDocument GetTableInfo(CollectionBase entries)
        {
            XmlElement rowsNode;
            XmlDocument tableInfo = InitializeTableInfo(out rowsNode);

            // Build Table
            rowsNode = (entries as TableEntryCollection).GetAllTableXML(rowsNode, TabLead);
            // An entry list that produces no row elements fails generation here, after the entry
            // count was already checked to be non-zero.
            if (rowsNode.ChildNodes == null || rowsNode.ChildNodes.Count == 0)
            {
                string msg = "There was no content information found. Table contains no nodes.  ";
                msg += "Common reasons for this are because of node bookmark settings, or if ";
                msg += "virtual bookmarks weren't properly created.  Please check the bookmark ";
                msg += "settings for the node as well as the node's content and try again.";
                VELVOVOPublisherTableException exc = new VELVOVOPublisherTableException(msg);
                throw exc;
            }

            return tableInfo;
        }

        /// <summary>
        /// Grabs the horizontal alignment as a string for the word properties.
        /// </summary>
        /// <param name="align"></param>
        /// <returns></returns>
        private string GetHorizAlignmentString(int align)
        {

            // Word's alignment numbers 1, 2 and 3 map to WordML center, right and both. Any other
            // value, including 0, becomes left.
            switch (align)
            {
                case 1://wAlignParagraphCenter:
                    return "center";
                case 2://wAlignParagraphRight:
                    return "right";
                case 3://wAlignParagraphJustify:
                    return "both";
                default:
                    return "left";
            }
        }

        public double GetFirstColLeftDistance(ITableCell cell)
        {

            return cell.GetFirstColLeftDistance();

        }

        private float GetFirstRowHeight(ITable table, int rowIndex)
        {
            ITableRow firstRow = table.GetRow(rowIndex);
            ConfigRetrievalHelper confHelper = new ConfigRetrievalHelper();
            bool getpointforheight = confHelper.GetBooleanConfig("GenerateToc.UseGetPointForRowHeight", false); ;
            bool coordsforheight = confHelper.GetBooleanConfig("GenerateToc.UseCoordsForRowHeight", false); ;

            float height;
            // This uses the same configuration switches as FinalizeXmlInformation to pick the
            // measuring method. An at-least minimum is applied the same way.
            if (firstRow.HeightRule == RowHeightRule.Exact)
            {
                height = firstRow.Height;
            }
            else
            {
                if (getpointforheight)
                {
                    height = GetRangeHeight(firstRow.Range);
                }
                else if (coordsforheight)
                {
                    height = GetRowHeight(table, rowIndex);
                }
                else
                {
                    height = GetRowHeightFromLines(firstRow.GetCell(0));

                }

                if (firstRow.HeightRule == RowHeightRule.AtLeast
                    && height < firstRow.Height)
                {
                    height = firstRow.Height;
                }
            }

            return height;
        }


        #endregion

        /// <summary>
        /// Since TableGeneratorOffice is not in Unity container, we need to set the flag
        /// separately.
        /// </summary>
        /// <param name="addForRepeatingRow"></param>
        public virtual void SetAddForRepeatingRowFlag(bool addForRepeatingRow)
        {
            this.AddForRepeatingRow = addForRepeatingRow;
        }
    }
}
