using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBCachedChecksumService served in process by CachedChecksumDBAccess.
    /// </summary>
    public class DBCachedChecksumService : CachedChecksumDBAccess, IDBCachedChecksumService
    {
    }
}
