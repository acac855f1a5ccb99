/*
 * Column names for hyperlink audit trail rows; all ten values match LmHyperlinkAudittrailColumn
 * exactly, so both classes address the same column set.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    /// <summary>
    /// Store trace on hyperlink's operations
    /// </summary>
    public class LinkAuditTrailColumn
    {
        public const string AuditTrailKey = "AUDITTRAIL_KEY";
        /// <summary>
        /// The member is called ContentKey, but the column string is HYPERLINK_KEY.
        /// </summary>
        public const string ContentKey = "HYPERLINK_KEY";
        public const string DocumentKey = "DOCUMENT_KEY";
        public const string UserID = "USER_ID";
        public const string Action = "ACTION";
        public const string ActionDateTime = "ACTIONDATETIME";
        public const string ChangedItem = "CHANGED_ITEM";
        public const string Description = "DESCRIPTION";
        public const string ContentType = "CONTENTTYPE";
        public const string AppCategory = "APPCATEGORY";

    }
}
