#pragma warning disable CS1591

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Helpers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Xml;
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;
    using VELTATIA.TRS.Common.Data.Interface.Enums;
    using VELTATIA.TRS.Common.Office.Interface.Word;
    using VELTATIA.TRS.Common.Utility.Helper;
    using VELTATIA.TRS.Common.Win.IO;
    using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
    using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
    using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Exceptions;
    using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables;

    /// <summary>
    /// Generator for working with TS Table templates, which uses OpenXMLFormat to read all the data.
    /// </summary>
    public class TableGeneratorOpenXML : TableGeneratorOffice, ITableGeneratorStrategy, ITableGenerator
    {
        /// <summary>
        /// Logging facility
        /// </summary>
        private readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public TableGeneratorOpenXML()
        { }

        /// <summary>
        /// The finalizer releases the Word template and application when Dispose was not called.
        /// </summary>
        ~TableGeneratorOpenXML()
        {
            this.Dispose();
        }

        /// <summary>
        /// Opens the table template for use.
        /// </summary>
        /// <param name="template">Full path of table template.</param>
        public void OpenTemplate(string template)
        {
            try
            {
                this.TableTemplate = this.WordApplication.Open(template, false);
            }
            catch (Exception e)
            {
                const string errMsg = "An unknown exception occurred while trying to open file {0}. \n\nException:{1}";
                string msg = string.Format(errMsg, template, e.ToString());
                this.UpdateStatusAndLog(msg, MessageSeverity.Error);
                throw;
            }
        }

        /// <summary>
        /// Saves the table template as the specified name.
        /// </summary>
        /// <param name="saveAsName">Name to save as.</param>
        public void SaveTemplate(string saveAsName)
        {
            try
            {
                this.TableTemplate.SaveAs(saveAsName);
            }
            catch (Exception e)
            {
                const string errMsg = "An unknown exception occurred while trying to save file to {0}.\n\nException:{1}";
                string msg = string.Format(errMsg, saveAsName, e.ToString());
                this.UpdateStatusAndLog(msg, MessageSeverity.Error);
                throw;
            }
        }

        public void ExportOpenXMLToWord(VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables.OpenXMLWordDocument openXmlDoc)
        {
            try
            {
                var outputDoc = openXmlDoc.Handle.Clone(TableGenerator.WordFilePath);
                outputDoc.Save();
                outputDoc.Dispose();
            }
            catch (Exception e)
            {
                const string errMsg = "An unknown exception occurred while trying to save file to {0}.\n\nException:{1}";
                string msg = string.Format(errMsg, TableGenerator.WordFilePath, e.ToString());
                this.UpdateStatusAndLog(msg, MessageSeverity.Error);
                throw;
            }
        }

        /// <summary>
        /// Opens a word document using word application.
        /// </summary>
        /// <param name="documentPath">Path of document.</param>
        /// <param name="readOnly">Whether or not to open as read only.</param>
        /// <returns>The opened document.</returns>
        private IDocument OpenDocument(string documentPath, bool readOnly)
        {
            try
            {
                IDocument doc = this.WordApplication.Open(documentPath, readOnly);
                if (doc == null)
                {
                    string msg =
                        "The word file {0} is not found or is inaccessible. Please check that it exists and that your user has the appropriate permissions to access this folder.";
                    msg = string.Format(msg, documentPath);
                    this.UpdateStatusAndLog(msg, MessageSeverity.Error);
                    // The document is null at this point, so only the Word application is
                    // released.
                    this.CloseAndReleaseDocument(doc);
                }

                return doc;
            }
            catch (Exception e)
            {
                const string errMsg =
                    "The word file {0} is not found or is inaccessible. Please check that it exists and that your user has the appropriate permissions to access this folder.\n\nException:{1}";
                string msg = string.Format(errMsg, documentPath, e.ToString());
                this.UpdateStatusAndLog(msg, MessageSeverity.Error);
                return null;
            }
        }

        /// <summary>
        /// Closes and releases the table template.
        /// </summary>
        private void CloseAndReleaseTableTemplate()
        {
            if (this.TableTemplate != null)
            {
                this.TableTemplate.Close();
            }

            this.WordApplication.Dispose();

            // Set everything to null in case Office hasn't been disposed properly.
            this.TableTemplate = null;
            this.WordApplication = null;
        }

        /// <summary>
        /// Helper method for closing and releasing the word document.
        /// </summary>
        /// <param name="doc">Document to close.</param>
        private void CloseAndReleaseDocument(IDocument doc)
        {
            if (doc != null)
            {
                doc.Close();
                doc = null;
            }

            if (this.WordApplication != null)
            {
                this.WordApplication.Dispose();

                // Set everything to null in case Office hasn't been disposed properly.
                this.WordApplication = null;
            }
        }

        /// <summary>
        /// Retrieves the font levels from the selected template.
        /// </summary>
        /// <returns>A sorted listdictionary containing the structure of the fonts for this template.</returns>
        private ListDictionary GetFontLevelsFromTemplate()
        {
            var level = new ListDictionary();
            string msg;
            string stylePrefix = this.GetStylePrefix();

            // Retrieve the font substitution table from the configuration file if it exists.
            NameValueCollection fontSubTable =
                ConfigurationManager.GetSection("fontSubstitutionTable") as NameValueCollection;

            // go through all the styles in the document.
            for (int i = 0; i < this.TableTemplate.StyleCount; i++)
            {
                IStyle style = this.TableTemplate.GetStyle(i);
                var styleName = style.Name.Trim();

                if (styleName.StartsWith(stylePrefix))
                {
                    // This is a valid style (with the configured prefix followed by the level index(es)),
                    //     so validate its levels and record the font settings.
                    string levels = styleName.Substring(stylePrefix.Length).Trim();
                    if (!this.ValidateLevels(levels, ' '))
                    {
                        msg =
                            "The levels {0} specified for the style {1} were not formatted properly. " +
                            "This style will not be applied to the table, the default font found in the first cell of the template will be used instead.";
                        msg = string.Format(msg, levels, styleName);
                        this.UpdateStatusAndLog(msg, MessageSeverity.Warning);
                        continue;
                    }

                    // parse all levels.
                    IStringParser strParser = this.GetStringParser();
                    ArrayList levelList = strParser.ParseLevelStringWithSpaces(levels);
                    if (levelList == null)
                    {
                        msg =
                            "There was an error processing the given font levels for style {0}. Please ";
                        msg +=
                            "double check the level strings for these and try again.  This style will not be used.";
                        msg = string.Format(msg, styleName);
                        this.UpdateStatusAndLog(msg, MessageSeverity.Warning);
                        continue;
                    }

                    if (levelList.Count == 0)
                    {
                        msg =
                            "There were no level numbers found in style named {0}.  A style must specify the levels which to apply it to. " +
                            "This style will not be applied to the table, the default font found in the first cell of the template will be used instead.";
                        msg = string.Format(msg, styleName);
                        this.UpdateStatusAndLog(msg, MessageSeverity.Warning);
                        continue;
                    }

                    // collect the font information for this style.
                    var properties = new ListDictionary();
                    properties.Add(XmlAttrWordStyle, style.Name);
                    string fontName = style.Font.Name;

                    if (fontSubTable != null)
                    {
                        string newFontName = fontSubTable[fontName];
                        if (!StringHelper.IsNullOrEmpty(newFontName, true))
                        {
                            fontName = newFontName;
                        }
                    }

                    properties.Add(XmlAttrFontFamily, fontName);
                    properties.Add(XmlAttrFontSize, style.Font.Size);
                    properties.Add(XmlAttrFontBold, style.Font.Bold);
                    properties.Add(XmlAttrFontItalic, style.Font.Italic);
                    properties.Add(XmlAttrFontUnderline, style.Font.Underline);
                    properties.Add(XmlAttrFontColor, style.Font.Color);

                    // set font properties to this level
                    foreach (object levelItem in levelList)
                    {
                        string strLevel = Convert.ToString(levelItem, CultureInfo.InvariantCulture);
                        // Level keys are integers, and a style listing a level already taken by an
                        // earlier style throws on the duplicate Add.
                        level.Add(int.Parse(strLevel, CultureInfo.InvariantCulture), properties);
                    }
                }
            }

            // Collect default regular table style properties
            // Set default properties
            IStyle defaultStyle = this.TableTemplate.GetTable(0).GetRow(1).GetCell(0).Style;
            var defaultProperties = new ListDictionary();
            defaultProperties.Add(XmlAttrWordStyle, defaultStyle.Name);

            string defaultFontName = defaultStyle.Font.Name;
            if (fontSubTable != null)
            {
                string newFontName = fontSubTable[defaultFontName];
                if (!StringHelper.IsNullOrEmpty(newFontName, true))
                {
                    defaultFontName = newFontName;
                }
            }

            defaultProperties.Add(XmlAttrFontFamily, defaultFontName);
            defaultProperties.Add(XmlAttrFontSize, defaultStyle.Font.Size);
            defaultProperties.Add(XmlAttrFontBold, defaultStyle.Font.Bold);
            defaultProperties.Add(XmlAttrFontItalic, defaultStyle.Font.Italic);
            defaultProperties.Add(XmlAttrFontUnderline, defaultStyle.Font.Underline);
            defaultProperties.Add(XmlAttrFontColor, defaultStyle.Font.Color);

            // The "default" key is a string while level keys are integers, so it cannot collide
            // with a level.
            level.Add("default", defaultProperties);

            return level;
        }

        /// <summary>
        /// Stores xml information in the selected table's last line.
        /// </summary>
        /// <param name="xDoc">Xml that will be stored.</param>
        private void StoreXmlInTable(XmlDocument xDoc)
        {
            using (var tempDoc =
                new VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables.OpenXMLWordDocument(TableGenerator.WordFilePath, true))
            {
                VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables.OpenXMLMainPart tableMainPart = tempDoc.MainPart;

                // last row of doc
                var xmlData = new VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables.OpenXMLRun(new Run());
                // The run is hidden at size 8 so the XML travels with the document without being
                // visible.
                xmlData.Properties.Visible = false;
                xmlData.Properties.Size = "8";
                xmlData.Text = XmlInformationID + xDoc.InnerXml;
                var newParagraph = new Paragraph(xmlData.Handle);
                // The appended paragraph becomes the document's last paragraph, which
                // RetrieveXmlFromWord relies on.
                VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables.OpenXMLParagraph appendedParagraph = tableMainPart.AddParagraph(newParagraph);
            }
        }

        /// <summary>
        /// Retrieves the xml information from the final row of the word document.
        /// </summary>
        /// <param name="doc">Document to retrieve information from.</param>
        /// <returns>Xml information found in last row of doc.</returns>
        private XmlDocument RetrieveXmlFromWord(IDocument doc)
        {
            // The XML is expected in the last paragraph, where StoreXmlInTable appended it.
            IParagraph para = doc.GetParagraph(doc.ParagraphCount - 1);
            string text = this.GetText(para);

            // did we find the xml information?
            if (!text.StartsWith(XmlInformationID))
            {
                this.UpdateStatusAndLog("The table information was not found for this table.  Table might have been corrupted. Please regenerate the table and try again.", MessageSeverity.Error);
                return null;
            }

            try
            {
                // The hidden XML paragraph is blanked in the open document, so it does not appear
                // in the PDF. A failure is only logged, and the XML is still parsed.
                para.Text = string.Empty;
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            // The identifier prefix is removed and the rest is parsed as XML with external
            // resolution disabled.
            text = text.Remove(0, XmlInformationID.Length);

            var tableInfo = new XmlDocument();
            tableInfo.XmlResolver = null;
            tableInfo.LoadXml(text.Trim());

            return tableInfo;
        }

        /// <summary>
        /// Gets the text from the given paragraph, excluding the hidden markup information text.
        /// </summary>
        /// <param name="paragraph">Paragraph to retrieve the text from.</param>
        /// <returns>The text of the paragraph without the hidden markup information text.</returns>
        private string GetText(IParagraph paragraph)
        {
            if (paragraph == null)
            {
                throw new ArgumentNullException(nameof(paragraph));
            }

            try
            {
                string fullText = paragraph.GetRawText();

                string text = fullText;
                // Text is cut just past the last occurrence of the root element name, which keeps
                // one character beyond it so the closing '>' is included and anything after it is
                // dropped.
                int foundUnicodeIndex = text.LastIndexOf(XmlElemVelvovoTableXrefs);
                if (foundUnicodeIndex >= 0)
                {
                    text = text.Substring(0, foundUnicodeIndex + XmlElemVelvovoTableXrefs.Length + 1);
                }

                return text;
            }
            catch (COMException cex)
            {
                this.Log.Error(cex);
            }

            return null;
        }

        /// <summary>
        /// Normalizes the word template so that the template can be used properly with
        /// Publisher.
        /// </summary>
        private void NormalizeWordTemplate(bool showInfo)
        {
            // Add normalizing properties to template to fix publisher viewing issues.
            ITable table = this.TableTemplate.GetTable(0);
            this.NormalizeWordTable(showInfo, table);
        }

        /// <summary>Normalizes the word table.</summary>
        /// <remarks>
        /// This method normalizes a table and makes it "Publisher friendly" and readable.
        /// This removes options which are not supported by Publisher, and which might
        /// have created problems with the table otherwise.
        /// </remarks>
        /// <param name="showInfo">Whether or not to show the information prior to normalizing.</param>
        /// <param name="table">The table to normalize.</param>
        private void NormalizeWordTable(bool showInfo, ITable table)
        {
            try
            {
                if (showInfo)
                {
                    string msg = "Publisher does not support table rows breaking across pages.  Disabling row breaks across pages.";
                    this.UpdateStatusAndLog(msg, MessageSeverity.Warning);
                    msg = "Publisher does not support paragraph spacing before/after in a table.  Setting those spacings to 0.";
                    this.UpdateStatusAndLog(msg, MessageSeverity.Warning);
                    msg = "Publisher does not support custom paragraph line spacing in a table.  Setting those spacings to single line.";
                    this.UpdateStatusAndLog(msg, MessageSeverity.Warning);
                }

                table.Normalize();
            }
            catch (COMException e)
            {
                // If row AllowAutoFit is true, even though it won't overrun...
                // It still caues a COMException({Value out of range.
                // This will cause the catch and let the user know to turn off the AllowAutoFit.
                if (table.AllowAutoFit && e.Message.IndexOf("Value out of range") > -1)
                {
                    const string errMsg =
                        "An error occurred while normalizing templates.  Publisher has recognized that the table " +
                        "template itself has allow auto fit enabled for the row.  This has most likely " +
                        "caused the row to run off the printable page, causing an exception.  Please " +
                        "turn this feature off in your table template and run the generation job again.";
                    this.UpdateStatusAndLog(errMsg, MessageSeverity.Error);
                }

                throw e;
            }
        }

        /// <summary>
        /// Calculates the height of a word table row.
        /// </summary>
        /// <param name="range">IRange to convert to height.</param>
        /// <returns>
        /// The height of the <paramref name="range"/>.
        /// </returns>
        private float GetRangeHeight(IRange range)
        {
            return range.GetRangeHeight();
        }

        /// <summary>Gets row height from the number of lines a row occupies.</summary>
        /// <remarks>
        /// Look at <paramref name="cell"/>'s range and get the number of lines in it, and
        /// then calculate the height from that information.
        /// </remarks>
        /// <param name="cell">cell to retrieve range from</param>
        /// <returns>heigh of row</returns>
        public float GetRowHeightFromLines(ITableCell cell)
        {
            try
            {
                IRange range = cell.Range;
                int lines = range.GetStaticLines();

                // if there are no lines, then we default to 1
                if (lines == 0)
                {
                    // A cell reporting zero lines is still measured as one line.
                    lines = 1;
                }

                try
                {
                    // font size per line of text, normal spacing.
                    float height = cell.Font.Size * lines;
                    if (lines == 1)
                    {
                        return height;
                    }
                    // if we have more than one line, we must calculate the multiple spacing distance
                    else
                    {
                        // Line spacing is divided by six to get the extra gap per line break; only
                        // the lines - 1 gaps between lines count. For example, 11pt font over 3
                        // lines with a spacing of 12 gives 33 + 2 × 2 = 37.
                        float spacingIntervals = range.LineSpacingHeight / 6.0f;
                        spacingIntervals *= lines - 1;
                        return height + spacingIntervals;
                    }
                }
                catch (Exception fox)
                {
                    string errMsg = "Exception occurred trying to get cell font size. Exception: {0}";
                    errMsg = string.Format(errMsg, fox.ToString());
                    this.UpdateStatusAndLog(errMsg, MessageSeverity.Warning, false);

                    // if we have a fox exception, then it's because we have automatic font size.  In that case, use our
                    // lines available calculation
                    return range.LinesToPoints(lines);
                }
            }
            catch (Exception e)
            {
                string errMsg = "Exception occurred trying to get cell lines to calculate row height. Exception: {0}";
                errMsg = string.Format(errMsg, e.ToString());
                this.UpdateStatusAndLog(errMsg, MessageSeverity.Warning, false);

                // if, somehow, we throw here, then just use what we think will be the default value.
                return 12.0f;
            }
        }

        /// <summary>
        /// Gets the height of a row from the top of the page of the row.
        /// </summary>
        /// <param name="table">Table to get row from.</param>
        /// <param name="rowIndex">Row index.</param>
        /// <returns>The row's height from the top of the page of the row.</returns>
        public float GetRowHeight(ITable table, int rowIndex)
        {
            float height = 0;

            try
            {
                ITableRow row = table.GetRow(rowIndex);
                IRange rangeOfFarBorder = null;
                ITableRow addedLastRow = null;

                if (rowIndex == table.RowCount - 1)
                {
                    // The last row has no following row to measure against, so a temporary row is
                    // added and removed once the measurement is done.
                    addedLastRow = table.AddRow(null);
                    rangeOfFarBorder = addedLastRow.Range;
                }
                else
                {
                    rangeOfFarBorder = table.GetRow(rowIndex + 1).Range;
                }

                float nearBorderStart = row.Range.GetVerticalPositionRelativeToPage();
                float farBorderStart = rangeOfFarBorder.GetVerticalPositionRelativeToPage();

                // When the next row starts higher than this one, the two rows are on different
                // pages.
                if (nearBorderStart > farBorderStart)
                {
                    // Page broken case - row is repeated automatically.
                    if (addedLastRow == null)
                    {
                        addedLastRow = table.AddRow(row);
                    }

                    farBorderStart = addedLastRow.Range.GetVerticalPositionRelativeToPage();
                }

                // normal case
                if (nearBorderStart < farBorderStart)
                {
                    height = farBorderStart - nearBorderStart;
                }
                else
                {
                    // last row case
                    IPageSetup pageSetup = row.Range.PageSetup;
                    // When the row crosses a page break, its height is the rest of the printable
                    // page below its top plus the part on the next page.
                    height = pageSetup.PageHeight - pageSetup.TopMargin - pageSetup.BottomMargin - nearBorderStart + farBorderStart;
                }

                if (addedLastRow != null)
                {
                    table.DeleteRow(addedLastRow);
                }

                this._log.DebugFormat("Row [{0}] Height={1}: top={2}, bottom={3}", rowIndex, height, nearBorderStart, farBorderStart);
            }
            catch (Exception e)
            {
                this._log.Error(e.Message + e.StackTrace);
                throw e;
            }

            return height;
        }

        /// <summary>
        /// Generates the word and PDF table based on the given entries.
        /// </summary>
        /// <param name="entries">The table entries.</param>
        /// <returns>true if the table was generated successfully.</returns>
        public override bool GenerateWordAndPDFTable(CollectionBase entries)
        {
            // start the process.
            try
            {
                //// Generate the Word Table from the Template
                this.UpdateStatusAndLog("Opening Word Template", MessageSeverity.Info);
                this.OpenTemplate(TableGenerator.TemplatePath);
                this.HandleProcessCancellation();

                this.UpdateStatusAndLog("Validating Template and Table Settings", MessageSeverity.Info);
                this.ValidateTableSettings(TableGenerator.CurrentNode.TableContent.BookmarkLevels, entries);
                this.HandleProcessCancellation();

                this.UpdateStatusAndLog("Normalizing Word Template options", MessageSeverity.Info);
                this.NormalizeWordTemplate(true);
                this.HandleProcessCancellation();

                this.UpdateStatusAndLog("Table/Template settings validated", MessageSeverity.Info);

                //// Retrieve font levels/fonts from Word Template
                this.UpdateStatusAndLog("Retrieving all levels for fonts", MessageSeverity.Info);
                // Font levels must be read while the template is still open, before the rows are
                // added.
                TableGenerator._fontLevels = this.GetFontLevelsFromTemplate();
                this.HandleProcessCancellation();

                this.UpdateStatusAndLog("Setting Tab Stops for Template", MessageSeverity.Info);
                this.HandleProcessCancellation();

                //// Retrieve information of Table to brought back into Word Document
                this.UpdateStatusAndLog("Retrieving table information", MessageSeverity.Info);
                XmlDocument tableInfo = this.GetTableInfo(entries);
                this.HandleProcessCancellation();

                //// Create the Document in copied table
                this.UpdateStatusAndLog("Creating table from retrieved information", MessageSeverity.Info);
                this.AddRowsToTable(tableInfo);
                this.HandleProcessCancellation();

                //// Store VELVOVO Table XREFs in MS Word Document
                this.UpdateStatusAndLog("Storing XML Information", MessageSeverity.Info);
                this.StoreXmlInTable(tableInfo);
                this.HandleProcessCancellation();

                //// finally save the newly generated word document
                this.UpdateStatusAndLog("Saving Word Table", MessageSeverity.Info);
                // The file written through Open XML is reopened in Word and normalized again,
                // because the row copies may bring back settings that Publisher cannot use.
                this.OpenTemplate(TableGenerator.WordFilePath);
                this.NormalizeWordTemplate(false);
                this.SaveTemplate(TableGenerator.WordFilePath);
                this.UpdateStatusAndLog("Word Table Saved", MessageSeverity.Info);

                //// Continue to convert the Word Document into a PDF, if a PDF name is passed in.
                if (TableGenerator.PdfFilePath.Length > 0)
                {
                    // The Word template must be released before PDF conversion reopens the same
                    // file.
                    this.CloseAndReleaseTableTemplate();

                    // convert to PDF
                    this.UpdateStatusAndLog("Starting PDF Conversion Process", MessageSeverity.Info);
                    if (!this.GeneratePDFTable())
                    {
                        this.UpdateStatusAndLog("Unable to convert Word table to PDF. Conversion Failed.", MessageSeverity.Error);
                        return false;
                    }

                    this.UpdateStatusAndLog("Table has been converted to PDF.", MessageSeverity.Info);
                }
            }
            catch (ThreadAbortException)
            {
                // we're cancelled from the background worker
                return false;
            }
            catch (VELVOVOPublisherTableException e)
            {
                this.UpdateStatusAndLog(e.Message, MessageSeverity.Error);

                return false;
            }
            catch (Exception e)
            {
                const string errMsg = "An exception occurred while trying to generate the Table. Generation failed.\n\nException:{0}";
                string msg = string.Format(errMsg, e.ToString());
                this.UpdateStatusAndLog(msg, MessageSeverity.Error);
                return false;
            }
            finally
            {
                // Release runs on every path, including after the early release before PDF
                // conversion; CloseAndReleaseTableTemplate calls Dispose on WordApplication
                // without a null check.
                this.CloseAndReleaseTableTemplate();
            }

            return true;
        }

        /// <summary>
        /// Takes a place holder version of the word document and generate a pdf version. Including the proper page numbering
        /// and formatting.
        /// </summary>
        /// <returns>true if succeeded.</returns>
        public override bool GeneratePDFTable()
        {
            string msg;
            IDocument doc = null;

            // start the process.
            try
            {
                if (!File.Exists(TableGenerator.WordFilePath))
                {
                    msg =
                        "Word file {0} specified for conversion to PDF was not found. " +
                        "Please re-generate the word table and try again.";
                    this.UpdateStatusAndLog(string.Format(msg, TableGenerator.WordFilePath), MessageSeverity.Error);
                    return false;
                }

                this.UpdateStatusAndLog("Retrieving XML formatted Word Document", MessageSeverity.Info);
                var wordMLDoc = this.GetWordMLDocFromPath(TableGenerator.WordFilePath);

                //// Open the Document
                this.UpdateStatusAndLog("Opening Word Table", MessageSeverity.Info);
                doc = this.OpenDocument(TableGenerator.WordFilePath, false);
                if (doc == null)
                {
                    return false;
                }

                //// Get the XML from the end of the document
                this.UpdateStatusAndLog("Retrieving Table Information", MessageSeverity.Info);
                XmlDocument tableInfo = this.RetrieveXmlFromWord(doc);
                if (tableInfo == null)
                {
                    return false;
                }

                //// Finish retrieving all the places of the xml information, including heights of rows and left edges of columns.
                if (!this.FinalizeXmlInformation(ref tableInfo, doc, wordMLDoc))
                {
                    return false;
                }
                this.UpdateStatusAndLog("Printing Word Table to PDF", MessageSeverity.Info);

                if (!this.ConvertToPdf(doc, TableGenerator.PdfFilePath))
                {
                    return false;
                }

                //// Save the XML information to our PDF document.
                this.UpdateStatusAndLog("Saving Table Information", MessageSeverity.Info);
                this.SetXrefAsDocInfo(TableGenerator.PdfFilePath, tableInfo);
            }
            catch (ThreadAbortException)
            {
                // we're cancelled from the background worker
                return false;
            }
            catch (Exception e)
            {
                msg = "An exception occurred while trying to convert this Table to PDF. Render Failed.\n\n Exception:{0}";
                msg = string.Format(msg, e.ToString());
                this.UpdateStatusAndLog(msg, MessageSeverity.Error);
                return false;
            }
            finally
            {
                this.CloseAndReleaseDocument(doc);
            }

            return true;
        }

        /// <summary>
        /// Adds the row's information into the table in the template.
        /// </summary>
        /// <param name="tableInfo">Information about the table.</param>
        private void AddRowsToTable(XmlDocument tableInfo)
        {
            var configHelper = new ConfigRetrievalHelper();
            var useOldTableGen = configHelper.GetBooleanConfig("DoNotUseTablePerformanceEnhancement", false);
            if (useOldTableGen)
            {
                this.AddRowsToTableOld(tableInfo);
            }
            else
            {
                this.AddRowsToTableXml(tableInfo);
            }
        }

        private void AddRowsToTableXml(XmlDocument tableInfo)
        {
            string msg;

            try
            {
                XmlNode rows = tableInfo.DocumentElement.SelectSingleNode(".//" + XmlAttrRows);
                XmlNodeList columns = tableInfo.SelectNodes(".//" + XmlAttrColumns);

                float paddingAdjustments = this.TableTemplate.GetTable(0).GetRow(1).GetCell(0).LeftPadding;

                // View the document in XML and do all the final adjustments ourselves rather than rely on Office.
                this.UpdateStatusAndLog("Converting Word Template to XML.", MessageSeverity.Info);

                // The Office template is released before the same file is opened through Open XML,
                // so the two do not hold it open at the same time.
                this.CloseAndReleaseTableTemplate();
                OpenSettings openSettings = new OpenSettings
                {
                    CompatibilityLevel = default(CompatibilityLevel),
                    MarkupCompatibilityProcessSettings = new MarkupCompatibilityProcessSettings(MarkupCompatibilityProcessMode.ProcessAllParts, DocumentFormat.OpenXml.FileFormatVersions.Office2007),
                };

                using (var tempDoc = new VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables.OpenXMLWordDocument(TableGenerator.TemplatePath, true, openSettings))
                {
                    VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables.OpenXMLMainPart tableMainPart = tempDoc.MainPart;
                    this.UpdateStatusAndLog("Word Template converted to XML. Populating Table.", MessageSeverity.Info);
                    VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables.OpenXMLTable genTable = tableMainPart.Tables[0];
                    VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables.OpenXMLTableRow genTableRow = genTable.Rows[1];
                    // The template's second row is kept as a pristine clone before the first pass
                    // fills it in, so every added row starts from the unfilled template layout.
                    var dummyRow = genTableRow.CloneNode(true);
                    bool isfirstLoop = true;

                    for (var i = 0; i < rows.ChildNodes.Count; i++)
                    {
                        XmlNode row = rows.ChildNodes[i];

                        // add row id attribute
                        var idAttr = row.OwnerDocument.CreateAttribute(XmlAttrRowId);
                        // Row ids are the prefix plus the zero-based entry index; the same string
                        // goes into the hidden marker cell, which is how FinalizeXmlInformation
                        // maps rendered rows back to entries.
                        idAttr.Value = RowIdPrefix + i.ToString();
                        row.Attributes.Append(idAttr);
                        // The first entry reuses the template row itself so no empty template row
                        // is left behind; every later entry appends a fresh copy of the clone.
                        VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables.OpenXMLTableRow addedRow = isfirstLoop ? genTableRow : genTable.AddNewRow(dummyRow.CloneNode(true));
                        isfirstLoop = false;

                        VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables.OpenXMLTableCell cell = addedRow.Cells[0];

                        // now set the padding
                        ConvertHelper convHelp = new ConvertHelper();

                        float rowLeftPadding = convHelp.ToFloat(row.Attributes[XmlAttrLeftPadding].Value);

                        // Word cell margins are in twentieths of a point, so padding in points is
                        // multiplied by 20; a template padding of 5.4 plus a row padding of 10
                        // gives "308".
                        string cellLeftMargin = Convert.ToString(20 * (paddingAdjustments + rowLeftPadding), CultureInfo.InvariantCulture);

                        //// set the alignment
                        string cellHorizAlign = columns[0].ChildNodes[0].Attributes[XmlAttrCellHorizAlign].Value;

                        // set the text
                        string cellText = this.XmlCharacterWhitelist(row.Attributes[XmlAttrRowText].Value);
                        // Handle text value with tabs, so the generated table cannot append the other lines to the next cell
                        cell.RemoveChild(cell.Paragraph.Handle);
                        cell.Handle.Append(new Paragraph(BuildParagraphWithTabs(cellText)));

                        ////// set the style
                        string wordStyle = row.Attributes[XmlAttrWordStyle].Value.ToLower();
                        // The style list is looked up by lower-cased name. When the name is a
                        // comma-separated list, the first part found is used, and styleId stays
                        // null when none match, which triggers the warning.
                        object styleId = tableMainPart.StyleIdList[wordStyle];

                        if (styleId != null)
                        {

                            cell.Paragraph.Properties.StyleId = Convert.ToString(styleId, CultureInfo.InvariantCulture);
                        }
                        else if (wordStyle.IndexOf(",") > -1)
                        {
                            foreach (var singleWordStyle in wordStyle.Split(','))
                            {
                                styleId = tableMainPart.StyleIdList[singleWordStyle];
                                if (styleId != null)
                                {
                                    cell.Paragraph.Properties.StyleId = Convert.ToString(styleId, CultureInfo.InvariantCulture);
                                    break;
                                }
                            }
                        }
                        // if we can't find a style for this row, log a warning
                        if (styleId == null)
                        {
                            msg = "There was an error updating the styles for table entry {0}. ";
                            if (!StringHelper.IsNullOrEmpty(wordStyle, false)) { msg += string.Format("The style name that couldn't be set was \"{0}\". ", wordStyle); }
                            msg += "Styles might not be properly formatted in output.";
                            msg = string.Format(msg, cell.Paragraph.Run.Text);
                            this.UpdateStatusAndLog(msg, MessageSeverity.Warning);
                        }

                        cell.Properties.Margin.LeftMargin.Width = cellLeftMargin;
                        cell.Paragraph.Properties.Justification = this.GetHorizAlignmentString(Convert.ToInt16(cellHorizAlign, CultureInfo.InvariantCulture));

                        //// add one more cell for the marker for the rid to be kept in publisher
                        VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables.OpenXMLTableCell ridMarkerCell = addedRow.Cells[addedRow.Cells.Length - 1];
                        if (styleId != null)
                        {
                            // The marker cell gets the raw style name only when a style was
                            // resolved for the text cell.
                            ridMarkerCell.Paragraph.Properties.StyleId = row.Attributes[XmlAttrWordStyle].Value;
                        }

                        ridMarkerCell.Paragraph.Run.Text = Convert.ToString(RowIdPrefix + Convert.ToString(i, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                        // The marker is hidden so it does not show in the output, but it still
                        // survives in the cell text that is read back later.
                        ridMarkerCell.Paragraph.Run.Properties.Visible = false;

                        this.HandleProcessCancellation();
                    }

                    // The populated document is cloned to the Word output path; the template file
                    // opened above is never saved over.
                    this.ExportOpenXMLToWord(tempDoc);
                }

                this.UpdateStatusAndLog("Word Table populated, saving information.", MessageSeverity.Info);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                msg = "There was an exception while populating the table.";
                VELVOVOPublisherTableException publisherEx = new VELVOVOPublisherTableException(msg, e);
                throw publisherEx;
            }
        }

        private void AddRowsToTableOld(XmlDocument tableInfo)
        {
            string msg;

            try
            {
                XmlNode rows = tableInfo.DocumentElement.SelectSingleNode(".//" + XmlAttrRows);
                XmlNodeList columns = tableInfo.SelectNodes(".//" + XmlAttrColumns);

                bool isFirstLoop = true;

                var table = this.TableTemplate.GetTable(0);

                float paddingAdjustments = table.GetRow(1).GetCell(0).LeftPadding;

                for (var i = 0; i < rows.ChildNodes.Count; i++)
                {
                    XmlNode row = rows.ChildNodes[i];

                    // add row id attribute
                    var idAttr = row.OwnerDocument.CreateAttribute(XmlAttrRowId);
                    idAttr.Value = RowIdPrefix + i.ToString();
                    row.Attributes.Append(idAttr);

                    //// Currently there's an extra row in the table. So we have to set the values in the second 
                    //// row initially to clear it out and then for every other row, we just add a new one.
                    ITableRow tableRow = isFirstLoop ? table.GetRow(1) : table.AddRow(null);
                    isFirstLoop = false;

                    var wordStyle = row.Attributes[XmlAttrWordStyle].Value;
                    var style = this.TableTemplate.GetStyleByName(wordStyle);
                    tableRow.SetStyle(style);

                    ITableCell cell = tableRow.GetCell(0);

                    // now set the padding
                    var convHelp = new ConvertHelper();

                    cell.LeftPadding = paddingAdjustments + convHelp.ToFloat(row.Attributes[XmlAttrLeftPadding].Value);

                    // set the alignment
                    cell.HorizontalAlignment = Convert.ToInt32(columns[0].ChildNodes[0].Attributes[XmlAttrCellHorizAlign].Value);
                    cell.VerticalAlignment = Convert.ToInt32(columns[0].ChildNodes[0].Attributes[XmlAttrCellVertAlign].Value);

                    // set the text
                    cell.Text = row.Attributes[XmlAttrRowText].Value;

                    //// add one more cell for the marker for the rid to be kept in publisher
                    ITableCell ridMarkerCell = tableRow.GetCell(tableRow.CellCount - 1);

                    ridMarkerCell.Text = RowIdPrefix + Convert.ToString(i, CultureInfo.InvariantCulture);

                    ridMarkerCell.Font.Hidden = true;

                    this.HandleProcessCancellation();
                }

                this.SaveTemplate(TableGenerator.WordFilePath);
                this.CloseAndReleaseTableTemplate();
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                msg = "There was an exception while populating the table.";
                VELVOVOPublisherTableException publisherEx = new VELVOVOPublisherTableException(msg, e);
                throw publisherEx;
            }
        }

        /// <summary>
        /// Converts the given document to pdf and saves it to the given output path.
        /// </summary>
        /// <param name="document">Document to convert.</param>
        /// <param name="outputPath">The pdf path to save the document to.</param>
        /// <returns>true if the document was converted successfully.</returns>
        private bool ConvertToPdf(IDocument document, string outputPath)
        {
            try
            {
                document.Export(outputPath, "PDF");
            }
            catch (Exception e)
            {
                const string errMsg = "An exception occurred while trying to convert this Table to PDF. Render Failed.\n\n Exception:{0}";
                string msg = string.Format(errMsg, e.ToString());
                this.UpdateStatusAndLog(msg, MessageSeverity.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Releases resources associated with this instance.
        /// </summary>
        public void Dispose()
        {
            this.CloseAndReleaseTableTemplate();
        }

        /// <summary>Get row height before the table is generated. -- at this point, the table has the last row of container node.</summary>
        /// <param name="table">The table.</param>
        /// <param name="rowIndex">Index of the row.</param>
        /// <returns>Height of row.</returns>
        private float GetFirstRowHeight(ITable table, int rowIndex)
        {
            ITableRow row = table.GetRow(rowIndex);

            var configHelper = new ConfigRetrievalHelper();
            var useRowHeight = configHelper.GetBooleanConfig("GenerateToc.UseGetPointForRowHeight", false);
            var useCells = configHelper.GetBooleanConfig("GenerateToc.UseCoordsForRowHeight", false);

            //// Note: if the row has an "at least" height rule and the calculated height is
            ////       below the declared height, the declared height is used instead.
            float cellHeight;

            // An exact height rule is taken as is; otherwise the configured measuring method
            // applies, and "at least" sets a minimum.
            if (row.HeightRule == RowHeightRule.Exactly)
            {
                cellHeight = row.Height;
            }
            else
            {
                if (useRowHeight)
                {
                    cellHeight = this.GetRangeHeight(row.Range);
                }
                else if (useCells)
                {
                    cellHeight = this.GetRowHeight(table, rowIndex);
                }
                else
                {
                    cellHeight = this.GetRowHeightFromLines(row.GetCell(0));
                }

                if (row.HeightRule == RowHeightRule.AtLeast && cellHeight < row.Height)
                {
                    cellHeight = row.Height;
                }
            }

            return cellHeight;
        }

        /// <summary>
        /// Finalizes the xml information that will be ultimately stored in the pdf's metadata.
        /// </summary>
        /// <param name="tableInfo">Xml doc that will be initialized to values.</param>
        /// <param name="doc">Document to gather row and column information from.</param>
        /// <param name="wordMLDoc">The same document, but as a Word ML mapped doc.</param>
        /// <returns>true if information was obtained successfully.</returns>
        private bool FinalizeXmlInformation(ref XmlDocument tableInfo, IDocument doc, WordMLDocument wordMLDoc)
        {
            try
            {
                var configHelper = new ConfigRetrievalHelper();

                // Every table in the document is processed, but the column attributes are always
                // written into the single columns node of the table info, so a later table
                // overwrites the values of an earlier one.
                for (int tcount = 0; tcount < doc.TableCount; tcount++)
                {
                    ITable table = doc.GetTable(tcount);

                    //// Set Rows
                    var rows = new List<ITableRow>();
                    for (int rcount = 0; rcount < table.RowCount; rcount++)
                    {
                        rows.Add(table.GetRow(rcount));
                        this.HandleProcessCancellation();
                    }

                    //// Set Columns
                    ITableRow lastRow = (tcount == 0 ? table.GetRow(1) : table.GetRow(0));
                    var cells = new List<ITableCell>();
                    for (int cellCount = 0; cellCount < lastRow.CellCount; cellCount++)
                    {
                        ITableCell cell = lastRow.GetCell(cellCount);
                        cells.Add(cell);
                        this.HandleProcessCancellation();
                    }

                    int colLength = table.ColumnCount;

                    bool firstLoopFinished = false;
                    bool useRowHeight = configHelper.GetBooleanConfig("GenerateToc.UseGetPointForRowHeight", false);
                    bool useCells = configHelper.GetBooleanConfig("GenerateToc.UseCoordsForRowHeight", false);
                    object getForRepeatingRow = configHelper.GetConfig("GenerateToc.AddForRepeatingRow");
                    // The repeating-row option keeps its earlier value when the setting is absent.
                    if (getForRepeatingRow != null)
                        this.AddForRepeatingRow = Convert.ToBoolean(getForRepeatingRow);

                    //// pre-gather the right-most cells in the table in case there are multiple nested routine tables.
                    var lastColCells = new List<ITableCell>();
                    ITableColumn lastCol = table.GetColumn(colLength - 1);
                    for (int cellCount = 0; cellCount < lastCol.CellCount; cellCount++)
                    {
                        ITableCell lastColCell = lastCol.GetCell(cellCount);
                        lastColCells.Add(lastColCell);
                        this.HandleProcessCancellation();
                    }

                    //// pre-gather the left-most cells in the table.
                    var firstColCells = new List<ITableCell>();
                    ITableColumn firstCol = table.GetColumn(0);
                    for (int cellCount = 0; cellCount < firstCol.CellCount; cellCount++)
                    {
                        ITableCell firstColCell = firstCol.GetCell(cellCount);
                        firstColCells.Add(firstColCell);
                        this.HandleProcessCancellation();
                    }

                    float firstRowHeight = -1;
                    int rcountTally = -1;
                    for (int rcount = 0; rcount < rows.Count; rcount++)
                    {
                        ITableRow row = rows[rcount];

                        rcountTally++;

                        // Rows of the WordML view and of the Office table are walked in step by
                        // rcountTally, so both must list the same rows in the same order; a table
                        // with more Office rows than WordML rows throws here and the whole
                        // finalize step returns false.
                        WordMLTableRowNode publicationRow = wordMLDoc.Tables[tcount].Rows[rcountTally];

                        // Remember the height of a repeating first row.
                        if (rcountTally == 1 && this.AddForRepeatingRow)
                        {
                            if (row.IsRepeatingRow())
                            {
                                firstRowHeight = this.GetFirstRowHeight(table, rcount);
                                firstLoopFinished = true;
                            }
                        }

                        //// Get CellText
                        ITableCell cell = lastColCells[rcountTally];

                        WordMLTableCellNode rowIdCell = publicationRow.Cells[publicationRow.Cells.Length - 1];
                        string value = rowIdCell.CellText;
                        // Rows whose marker cell does not carry the row id prefix are header or
                        // template rows with no entry in the table info, so they get no height,
                        // page or top.
                        if (!value.StartsWith(RowIdPrefix))
                        {
                            continue;
                        }

                        string query = string.Format(".//*[@{0}='{1}']", XmlAttrRowId, value);
                        // The marker text was written as the row id attribute during population,
                        // so this lookup finds the matching entry. If the marker text matches no
                        // row, xmlNode is null and the append below throws.
                        XmlNode xmlNode = tableInfo.SelectSingleNode(query);

                        double height;

                        if (publicationRow.HeightRule == WordTableRowHeightRule.Exact)
                        {
                            // Row heights in the WordML view are in twips (20 per point); dividing
                            // by 20 gives points, so an exact height of 360 twips stores 18. Both
                            // operands are integral here, so any fraction of a point is dropped
                            // before the value reaches the double.
                            height = publicationRow.Height / 20; 
                        }
                        else
                        {
                            if (useRowHeight)
                            {
                                cell.ScrollIntoView(false);
                                height = this.GetRangeHeight(cell.Range);
                            }
                            else if (useCells)
                            {
                                // sometimes if the row is page-broken, then the row height property lies about
                                // the value that it returns - we remedy that function by using our own locally
                                // managed logic
                                cell.ScrollIntoView(false);
                                height = this.GetRowHeight(table, rcount);
                            }
                            else
                            {
                                // calculate height based on the number of lines
                                height = this.GetRowHeightFromLines(firstColCells[rcountTally]);
                            }

                            // An "at least" rule lets the row grow but never shrink below its
                            // declared height, so a measured 10pt against a declared 300 twips
                            // (15pt) is stored as 15.
                            if (publicationRow.HeightRule == WordTableRowHeightRule.AtLeast && height < publicationRow.Height / 20)
                            {
                                height = publicationRow.Height / 20; //// publicationRow.Height is in twips
                            }
                        }

                        //// Set RowHeight to tableInfo
                        XmlAttribute attribute = tableInfo.CreateAttribute(XmlAttrRowHeight);
                        attribute.Value = Convert.ToString(height, CultureInfo.InvariantCulture);
                        xmlNode.Attributes.Append(attribute);

                        //// Set the page number for the row
                        attribute = tableInfo.CreateAttribute(XmlAttrPageNumber);

                        int pageNum = cell.GetActiveEndPageNumber();
                        attribute.Value = Convert.ToString(pageNum, CultureInfo.InvariantCulture);
                        xmlNode.Attributes.Append(attribute);

                        //// Set the Row Top in its page
                        double rowTop = cell.Range.GetVerticalPositionRelativeToPage();

                        if (this.AddForRepeatingRow && pageNum > 1 & firstLoopFinished)
                        {
                            rowTop += firstRowHeight;
                        }

                        attribute = tableInfo.CreateAttribute(XmlAttrRowTop);
                        attribute.Value = Convert.ToString(rowTop, CultureInfo.InvariantCulture);
                        xmlNode.Attributes.Append(attribute);

                        // The row text in the info is replaced with the text Word actually
                        // rendered in the first column, so cross-references match the final
                        // output.
                        xmlNode.Attributes[XmlAttrRowText].Value = firstColCells[rcountTally].Text;

                        this.HandleProcessCancellation();
                    }

                    //// Get overall column widths for table.
                    XmlNode columns = tableInfo.SelectSingleNode(".//" + XmlAttrColumns);
                    double colRightEdge = -1;
                    double pad = -1;

                    for (int i = 0; i < colLength; i++)
                    {
                        ITableCell cell = cells[i];

                        XmlNode columnCell = columns.ChildNodes[i];
                        double columnLeft;

                        //// this is indent level for very first column cell
                        if (i == 0)
                        {
                            columnLeft = this.GetFirstColLeftDistance(cell); 
                            colRightEdge = columnLeft;
                        }
                        else
                        {
                            // Each later column starts at the previous column's content right edge
                            // plus that cell's right padding and this cell's left padding. For
                            // example, with a first left of 10, width 100, paddings 5 and 5,
                            // content width is 90, the right edge is 100, and the next column
                            // starts at 100 + 5 + 5 = 110.
                            columnLeft = colRightEdge + pad + cell.LeftPadding; 
                            colRightEdge = columnLeft;
                        }

                        // The stored width is the content width only; both paddings are taken off
                        // the full cell width.
                        double cellWidth = cell.Width - (cell.RightPadding + cell.LeftPadding); 
                        pad = cell.RightPadding; 
                        colRightEdge += cellWidth;

                        XmlAttribute xmlAttribute = tableInfo.CreateAttribute(XmlAttrColumnLeft);
                        xmlAttribute.Value = Convert.ToString(columnLeft, CultureInfo.InvariantCulture);
                        columnCell.Attributes.Append(xmlAttribute);

                        xmlAttribute = tableInfo.CreateAttribute(XmlAttrColumnWidth);
                        xmlAttribute.Value = Convert.ToString(cellWidth, CultureInfo.InvariantCulture);
                        columnCell.Attributes.Append(xmlAttribute);

                        //// This is the space before Regex XRefs occur.
                        float columnTopPad = cell.TopPadding + 2;
                        float columnBottomPad = cell.BottomPadding + 2;

                        xmlAttribute = tableInfo.CreateAttribute(XmlAttrColumnTopPad);
                        xmlAttribute.Value = Convert.ToString(columnTopPad, CultureInfo.InvariantCulture);
                        columnCell.Attributes.Append(xmlAttribute);

                        xmlAttribute = tableInfo.CreateAttribute(XmlAttrColumnBottomPad);
                        xmlAttribute.Value = Convert.ToString(columnBottomPad, CultureInfo.InvariantCulture);
                        columnCell.Attributes.Append(xmlAttribute);

                        this.HandleProcessCancellation();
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
                this.UpdateStatusAndLog(msg, MessageSeverity.Error);
                return false;
            }
        }
        /// <summary>
        /// Initializes the table info.
        /// </summary>
        /// <param name="rowsNode">Populated with the rows node for the information that was stored.</param>
        /// <returns>XmlDoc containing all the columns information.</returns>
        private XmlDocument InitializeTableInfo(out XmlElement rowsNode)
        {
            var tableInfo = new XmlDocument();

            // Initialize the document with known information.
            XmlNode decNode = tableInfo.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            tableInfo.AppendChild(decNode);

            XmlElement refNode = tableInfo.CreateElement("", XmlElemVelvovoTableXrefs, "");
            tableInfo.AppendChild(refNode);

            XmlElement columns = tableInfo.CreateElement(XmlAttrColumns);
            refNode.AppendChild(columns);

            ITable table = this.TableTemplate.GetTable(0);

            ITableRow tableRow = table.GetRow(1);
            for (int count = 0; count < tableRow.CellCount; count++)
            {
                ITableCell cell = tableRow.GetCell(count);

                int horizontalAlign = cell.HorizontalAlignment;
                int verticalAlign = cell.VerticalAlignment;

                // One column element is added per cell of template row 1, in order, so column
                // index i matches cell index i in the finalize step.
                XmlElement column = tableInfo.CreateElement(XmlAttrColumns);
                columns.AppendChild(column);

                XmlAttribute xmlAttr = tableInfo.CreateAttribute(XmlAttrCellVertAlign);
                xmlAttr.Value = Convert.ToString(verticalAlign, CultureInfo.InvariantCulture);
                column.Attributes.Append(xmlAttr);

                xmlAttr = tableInfo.CreateAttribute(XmlAttrCellHorizAlign);
                xmlAttr.Value = Convert.ToString(horizontalAlign, CultureInfo.InvariantCulture);
                column.Attributes.Append(xmlAttr);

                this.HandleProcessCancellation();
            }

            rowsNode = tableInfo.CreateElement(XmlAttrRows);
            refNode.AppendChild(rowsNode);

            return tableInfo;
        }

        /// <summary>
        /// Gets the information about the Table.
        /// </summary>
        /// <param name="entries">Table entries.</param>
        /// <returns>Xml document containing all the information about the Table.</returns>
        private XmlDocument GetTableInfo(CollectionBase entries)
        {
            XmlElement rowsNode;

            XmlDocument tableInfo = this.InitializeTableInfo(out rowsNode);

            // This fails with a null reference when entries is not a TableEntryCollection.
            rowsNode = (entries as TableEntryCollection).GetAllTableXML(rowsNode, this.TabLead);

            // An empty result stops generation with a table exception, which the caller reports
            // without treating it as a crash.
            if (rowsNode.ChildNodes == null || rowsNode.ChildNodes.Count == 0)
            {
                string errMsg = "There was no content information found. Table contains no nodes.  ";
                errMsg += "Common reasons for this are because of node bookmark settings, or if ";
                errMsg += "virtual bookmarks weren't properly created.  Please check the bookmark ";
                errMsg += "settings for the node as well as the node's content and try again.";
                VELVOVOPublisherTableException ex = new VELVOVOPublisherTableException(errMsg);
                throw ex;
            }

            return tableInfo;
        }

        /// <summary>
        /// Gets the string representation of the given align value.
        /// </summary>
        /// <param name="align">Align to convert.</param>
        /// <returns>A string value of the align.</returns>
        private string GetHorizAlignmentString(int align)
        {
            switch (align)
            {
                // Codes 1 to 3 map to Word justification values; any other code falls back to
                // left.
                case 1: // Center
                    return "center";
                    
                case 2: // Right
                    return "right";
                    
                case 3: // Justify
                    return "both";
                    
                default: // Left
                    return "left";
            }
        }

        /// <summary>
        /// Gets the distance from the left edge of the very first column in a word table.
        /// </summary>
        /// <param name="cell">table cell.</param>
        /// <returns>left distance from 1st column.</returns>
        public double GetFirstColLeftDistance(ITableCell cell)
        {
            return cell.GetFirstColLeftDistance();
        }


        private OpenXmlElement[] BuildParagraphWithTabs(string text)
        {
            var result = new List<OpenXmlElement>();
                   
            //// Handle the text value which contains "\t"
            if (text.Contains('\t'))
            {
                string[] words = text.Split('\t');
                for (int j = 0; j < words.Length; j++)
                {
                    string word = words[j];

                    // An empty piece comes from two adjacent tabs, or from a leading or trailing
                    // tab, and becomes only a tab run. A non-empty piece after the first is
                    // preceded by its tab, so "a\tb" gives a, tab, b.
                    if (word == "") // Handle the two "\t" next to each other
                    {
                        result.Add(new Run(new TabStop()));
                        continue;
                    }

                    if (j != 0)
                    {
                        result.Add(new Run(new TabStop()));
                    }

                    result.Add(new Run(new DocumentFormat.OpenXml.Wordprocessing.Text(word)));
                }
            }
            else
            {
                result.Add(new Run(new DocumentFormat.OpenXml.Wordprocessing.Text(text)));
            }

            return result.ToArray();
        }
    }
}
