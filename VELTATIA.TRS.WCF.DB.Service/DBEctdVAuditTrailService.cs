using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBEctdVAuditTrailService served in process by EctdVAuditTrailDBAccess.
    /// </summary>
    public class DBEctdVAuditTrailService : EctdVAuditTrailDBAccess, IDBEctdVAuditTrailService
    {
    }
}
