/*
 * Upper-case column names for bookmark attributes; the key column's value is ATTRIBUTE_KEY,
 * declared beside BOOKMARK_KEY.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class LmBookmarkattributeColumn
    {
        public const string BookmmarkAttributeKey = "ATTRIBUTE_KEY";
        public const string BookmarkKey = "BOOKMARK_KEY";
        /// <summary>
        /// These and the following columns repeat the author, owner, category, keyword and status
        /// strings of LinkAttributeColumn.
        /// </summary>
        public const string Author = "AUTHOR";
        public const string Owner = "OWNER";
        public const string AppCategory = "APPCATEGORY";
        public const string Keyword = "KEYWORD";
        public const string Status = "STATUS";
        public const string Shared = "SHARED";
        public const string IsReconciled = "ISRECONCILED";
        public const string IsMigrate = "ISMIGRATE";
    }
}
