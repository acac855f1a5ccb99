using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBApplicationHistoryService served in process by ApplicationHistoryDBAccess.
    /// </summary>
    public class DBApplicationHistoryService : ApplicationHistoryDBAccess, IDBApplicationHistoryService
    {
    }
}
