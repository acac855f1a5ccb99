using VELTATIA.TRS.Viewer.AuditTrail.Entity;

namespace VELTATIA.TRS.Viewer.AuditTrail.DataAccess.Interface
{
    public interface IAuditTrailDBAccess
    {
        /// <summary>Stores the entry and returns its key.</summary>
        long Add(AuditTrailEntity auditTrail);

        AuditTrailReport GetAuditTrailRecordByPaging(AuditTrailReportPagingCondition condition);
    }
}
