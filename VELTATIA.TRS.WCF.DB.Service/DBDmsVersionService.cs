using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBDmsVersionService served in process by DmsVersionDBAccess.
    /// </summary>
    public class DBDmsVersionService : DmsVersionDBAccess, IDBDmsVersionService
    {
    }
}
