/*
 * Upper-case column names for bookmark rows: display settings such as color, style and indent, a
 * destination document, page and rectangle, and PARENTKEY with SORTORDER.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class LmBookmarkColumn
    {
        public const string BookmarkKey = "BOOKMARK_KEY";
        public const string DocumentKey = "DOCUMENT_KEY";
        public const string Title = "TITLE";
        public const string Color = "COLOR";
        public const string Style = "STYLE";
        public const string Magnification = "MAGNIFICATION";
        public const string NamedDest = "NAMEDDEST";
        public const string OpenInWindow = "OPENINWINDOW";
        public const string PageJustification = "PAGEJUSTIFICATION";
        public const string ActionType = "ACTION_TYPE";
        public const string DestDocKey = "DESTDOC_KEY";
        public const string DestDocName = "DESTDOCNAME";
        /// <summary>
        /// The short value DEST_PG differs from the member name DestPage; the same string appears
        /// in LmHyperlinkColumn.DestinationPageNumber.
        /// </summary>
        public const string DestPage = "DEST_PG";
        public const string Zoom = "ZOOM";
        /// <summary>
        /// Rectangle sides use the one-letter suffixes L, T, R and B, declared here in left, top,
        /// right, bottom order.
        /// </summary>
        public const string DestRectLeft = "DESTRECT_L";
        public const string DestRectTop = "DESTRECT_T";
        public const string DestRectRight = "DESTRECT_R";
        public const string DestRectBottom = "DESTRECT_B";
        public const string IsOpen = "ISOPEN";
        public const string Indent = "INDENT";
        public const string SortOrder = "SORTORDER";
        public const string ParentKey = "PARENTKEY";
        public const string Deleted = "DELETED";
    }
}
