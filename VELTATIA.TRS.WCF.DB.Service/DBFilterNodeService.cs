using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBFilterNodeService served in process by FilterNodeDBAccess.
    /// </summary>
    public class DBFilterNodeService : FilterNodeDBAccess, IDBFilterNodeService
    {
    }
}
