/*
 * Hyperlink audit trail column names identical to LinkAuditTrailColumn, including ContentKey
 * mapping to HYPERLINK_KEY; a rename must be made in both classes.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class LmHyperlinkAudittrailColumn
    {
        public const string AuditTrailKey = "AUDITTRAIL_KEY";
        public const string ContentKey = "HYPERLINK_KEY";
        public const string DocumentKey = "DOCUMENT_KEY";
        public const string UserID = "USER_ID";
        public const string Action = "ACTION";
        public const string ActionDateTime = "ACTIONDATETIME";
        public const string ChangedItem = "CHANGED_ITEM";
        public const string Description = "DESCRIPTION";
        public const string ContentType = "CONTENTTYPE";
        /// <summary>
        /// APPCATEGORY is also the category column string in LinkAttributeColumn and
        /// LmBookmarkattributeColumn.
        /// </summary>
        public const string AppCategory = "APPCATEGORY";
    }
}
