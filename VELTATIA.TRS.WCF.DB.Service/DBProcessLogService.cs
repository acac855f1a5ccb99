using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBProcessLogService served in process by ProcessLogDBAccess.
    /// </summary>
    public class DBProcessLogService : ProcessLogDBAccess, IDBProcessLogService
    {
    }
}
