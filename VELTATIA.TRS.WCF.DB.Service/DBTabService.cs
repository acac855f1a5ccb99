using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBTabService served in process by TabDBAccess.
    /// </summary>
    public class DBTabService : TabDBAccess, IDBTabService
    {
    }
}
