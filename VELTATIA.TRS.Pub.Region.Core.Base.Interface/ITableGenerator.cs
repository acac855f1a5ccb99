using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Interface;
using IDocument = VELTATIA.TRS.Common.PDF.Interface.IDocument;
using System.Xml;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    /// <summary>
    /// Builds a table of contents as a Word table and as PDF; the XML attribute names below are
    /// shared between producing the table info and reading it back.
    /// </summary>
    public interface ITableGenerator
    {
        #region Public Properties


        /// <summary>
        /// Namespace that every attribute name below is used in.
        /// </summary>
        string XmlNameSpace { get; }
        string XmlElemVelvovoTableXrefs { get; }
        string XmlAttrPageNumber { get; }
        string XmlAttrFontFamily { get; }
        string XmlAttrWordStyle { get; }
        string XmlAttrFontSize { get; }
        string XmlAttrFontColor { get; }
        string XmlAttrFontBold { get; }
        string XmlAttrFontItalic { get; }
        string XmlAttrFontUnderline { get; }

        /// <summary>
        /// The Node ID Attribute.
        /// </summary>
        string XmlAttrNodeId { get; }
        /// <summary>
        /// The destination attributes carry what PopulateBookmarksByTableInfo needs to rebuild
        /// links.
        /// </summary>
        string XmlAttrDestDefinition { get; }
        string XmlAttrDestType { get; }
        string XmlAttrDestIsVirtual { get; }
        string XmlAttrDestinationPage { get; }
        string XmlAttrLeftPadding { get; }
        string XmlAttrCellVertAlign { get; }
        string XmlAttrCellHorizAlign { get; }
        /// <summary>
        /// Row, column and padding attributes describe how the table is laid out on the page.
        /// </summary>
        string XmlAttrRowText { get; }
        string XmlAttrRow { get; }
        string XmlAttrRows { get; }
        string XmlAttrRowId { get; }
        string XmlAttrColumns { get; }
        string XmlAttrColumn { get; }
        string XmlAttrColumnWidth { get; }
        string XmlAttrColumnLeft { get; }
        string XmlAttrColumnTopPad { get; }
        string XmlAttrColumnBottomPad { get; }
        /// <summary>
        /// Format string for a column's text.
        /// </summary>
        string XmlAttrColumnFormatString { get; }

        /// <summary>
        /// Position and size of each row, used to place bookmarks over it.
        /// </summary>
        string XmlAttrRowTop { get; }
        string XmlAttrRowHeight { get; }
        string XmlAttrRowIndex { get; }

        #endregion
        #region Public Methods

        /// <summary>
        /// Generates the Word Table and the corresponding PDF of the Table.
        /// </summary>
        /// <param name="tableNode"></param>
        /// <param name="logger"></param>
        /// <param name="templatePath">TableTemplate path</param>
        /// <param name="wordFilePath">Word Table File path</param>
        /// <param name="pdfFilePath">PDF Table File path</param>
        /// <returns></returns>
        bool GenerateWordAndPDFTable(ITableNode tableNode, ILogWriter logger, string templatePath, string wordFilePath, string pdfFilePath);

        /// <summary>
        /// Generates the PDF of the table.
        /// Does not import the tables
        /// </summary>
        /// <param name="tableNode"></param>
        /// <param name="wordFilePath"></param>
        /// <param name="pdfFilePath"></param>
        /// <returns></returns>
        bool GeneratePDFTable(ITableNode tableNode, string wordFilePath, string pdfFilePath);

        /// <summary>
        /// This function is used to populate bookmarks in all ind entries based
        /// on the table info In XML.
        /// </summary>
        /// <param name="document">PDF Document</param>
        /// <param name="tableInfo">Table Info</param>
        void PopulateBookmarksByTableInfo(IDocument document, XmlDocument tableInfo);

        /// <summary>
        /// Called by Property Sheet to check the table levels
        /// is correct.
        /// </summary>
        /// <param name="levels">Levels Numbers</param>
        /// <param name="sep">Levels Separators</param>
        /// <returns></returns>
        bool ValidateLevels(string levels, char sep);

        /// <summary>
        /// Updates the Process Status Dialog and writes the specified 
        /// message to the Task Log and to the Log File.
        /// </summary>
        /// <param name="message">Message To be shown in the Status Dialog and to be written to the TaskLog and Log File</param>
        /// <param name="severity">Severity of the message</param>
        /// <param name="createTaskLog">if true, a task log is created</param>
        void UpdateStatusAndLog(string message, MessageSeverity severity, bool createTaskLog);

        /// <summary>
        /// Handle any process cancellation that may occur.
        /// </summary>
        void HandleProcessCancellation();


        /// <summary>
        /// XML character whitelist
        /// </summary>
        /// <param name="inString"></param>
        /// <returns></returns>
        string XmlCharacterWhitelist(string inString);

        #endregion
    }
}
