using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBUserMappingService served in process by UserMappingDBAccess.
    /// </summary>
    public class DBUserMappingService : UserMappingDBAccess, IDBUserMappingService
    {
    }
}
