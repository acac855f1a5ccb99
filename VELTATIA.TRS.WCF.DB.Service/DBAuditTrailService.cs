using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBAuditTrailService served in process by AuditTrailDBAccess.
    /// </summary>
    public class DBAuditTrailService : AuditTrailDBAccess, IDBAuditTrailService
    {
    }
}
