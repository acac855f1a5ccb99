/*
 * Audit trail column names; every value is upper-case except SubjectType, which keeps the mixed
 * case used in HistoryObjectColumn, so case-sensitive lookups must match each exactly.
 */
namespace VELTATIA.TRS.DB.Interface.Tables.Vlm
{
    public class VlmAuditTrailColumn
    {

        public const string SubjectType = "SubjectType";
        public const string AudittrailKey = "AUDITTRAILKEY";
        public const string UserKey = "USERKEY";
        public const string UserName = "USERNAME";
        public const string ActionCode = "ACTIONCODE";
        public const string ActionDate = "ACTIONDATE";
        public const string Description = "DESCRIPTION";
    }
}
