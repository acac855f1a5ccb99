/*
 * Holds a single string key for audit trail filter information.
 */
namespace VELTATIA.TRS.Viewer.Entity.Constant
{
    public class AuditTrail
    {
        public const string AUDITTRAIL_FILTER_INFO = "AuditrailFilterInfo";
    }
}
