using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBNodeService served in process by NodeDBAccess.
    /// </summary>
    public class DBNodeService : NodeDBAccess, IDBNodeService
    {
    }
}
