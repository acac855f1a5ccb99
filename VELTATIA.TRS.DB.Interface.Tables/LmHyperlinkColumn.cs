/*
 * Upper-case column names for hyperlink rows: the source page and link rectangle, drawing
 * settings, link text, and a destination given by document, page, bookmark title, named
 * destination, zoom and rectangle.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class LmHyperlinkColumn
    {
        public const string HyperLinkKey = "HYPERLINK_KEY";
        public const string DocumentKey = "DOCUMENT_KEY";
        /// <summary>
        /// The value SOURCE_PG does not match the member name PageNumber, so lookups must use the
        /// constant.
        /// </summary>
        public const string PageNumber = "SOURCE_PG";
        /// <summary>
        /// The source rectangle uses the LINKRECT_ prefix and is declared left, right, top, bottom,
        /// unlike the top-before-right order in LmBookmarkColumn.
        /// </summary>
        public const string Left = "LINKRECT_L";
        public const string Right = "LINKRECT_R";
        public const string Top = "LINKRECT_T";
        public const string Bottom = "LINKRECT_B";
        /// <summary>
        /// Thickness maps to the WIDTH column.
        /// </summary>
        public const string Thickness = "WIDTH";
        public const string Highlight = "HIGHLIGHT";
        public const string Style = "STYLE";
        public const string Color = "COLOR";
        public const string LinkText = "LINKTEXT";
        public const string ActionType = "ACTION_TYPE";
        public const string DestinationDocumentKey = "DESTDOC_KEY";
        public const string DestinationDocumentName = "DESTDOCNAME";
        public const string DestinationPageType = "DESTPAGETYPE";
        public const string DestinationPageNumber = "DEST_PG";
        public const string BookmarkTitle = "BOOKMARKTITLE";
        public const string NamedDestination = "NAMEDDEST";
        public const string Magnification = "MAGNIFICATION";
        public const string OpenInWindow = "OPENINWINDOW";
        public const string Zoom = "ZOOM";
        public const string DestinationLeft = "DESTRECT_L";
        public const string DestinationRight = "DESTRECT_R";
        public const string DestinationTop = "DESTRECT_T";
        public const string DestinationBottom = "DESTRECT_B";
        public const string Deleted = "DELETED";
    }
}
