using VELTATIA.TRS.Viewer.AuditTrail.Entity;

namespace VELTATIA.TRS.Viewer.AuditTrail.Service.Contract
{
    public interface IAuditTrailService
    {
        int Add(AuditTrailEntity auditTrail);

        /// <summary>The description format configured for an audit action ("repository-add", ...).</summary>
        string GetConfiguration(string action);

        AuditTrailReport GetAuditTrailRecordByPaging(AuditTrailReportPagingCondition condition);
    }
}
