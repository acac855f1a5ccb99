using System;
using System.Reflection;
using log4net;
using VELTATIA.TRS.Viewer.AuditTrail.DataAccess.Interface;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.AuditTrail.Interface;

namespace VELTATIA.TRS.Viewer.AuditTrail.Logic
{
    /// <summary>
    /// Writes and reads the viewer's audit trail through the given data access.
    /// </summary>
    public class AuditTrailBusiness : IAuditTrailBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IAuditTrailDBAccess _dbAccess;

        public AuditTrailBusiness(IAuditTrailDBAccess dbAccess)
        {
            _dbAccess = dbAccess;
        }

        /// <summary>
        /// An entry without a time gets the current one. Returns the new entry's key.
        /// </summary>
        public int Add(AuditTrailEntity auditTrail)
        {
            if (auditTrail.AuditDateTime == null)
            {
                auditTrail.AuditDateTime = DateTime.Now;
            }
            try
            {
                return (int)_dbAccess.Add(auditTrail);
            }
            catch (Exception ex)
            {
                Log.Error("Cannot add the audit trail entry.", ex);
                throw;
            }
        }

        public AuditTrailReport GetAuditTrailRecordByPaging(AuditTrailReportPagingCondition condition)
        {
            return _dbAccess.GetAuditTrailRecordByPaging(condition);
        }

        public AuditTrailReport GetAllAuditTrailRecord(AuditTrailReportPagingCondition condition)
        {
            // No page size means no LIMIT: every matching record.
            condition.PageSize = 0;
            condition.PageIndex = 0;
            return _dbAccess.GetAuditTrailRecordByPaging(condition);
        }
    }
}
