using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBPubVAuditTrailService served in process by PubVAuditTrailDBAccess.
    /// </summary>
    public class DBPubVAuditTrailService : PubVAuditTrailDBAccess, IDBPubVAuditTrailService
    {
    }
}
