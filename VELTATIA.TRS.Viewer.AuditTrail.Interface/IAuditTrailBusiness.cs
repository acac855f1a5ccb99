/*
 * Declares adding an audit trail entry, which returns an int, and reading a report with the
 * filters of one paging condition.
 */
using VELTATIA.TRS.Viewer.AuditTrail.Entity;

namespace VELTATIA.TRS.Viewer.AuditTrail.Interface
{
    public interface IAuditTrailBusiness
    {
        int Add(AuditTrailEntity auditTrail);

        AuditTrailReport GetAuditTrailRecordByPaging(AuditTrailReportPagingCondition condition);

        /// <summary>Every record the condition's filters select, without paging.</summary>
        AuditTrailReport GetAllAuditTrailRecord(AuditTrailReportPagingCondition condition);
    }
}
