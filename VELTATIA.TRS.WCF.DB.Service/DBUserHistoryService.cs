using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBUserHistoryService served in process by UserHistoryDBAccess.
    /// </summary>
    public class DBUserHistoryService : UserHistoryDBAccess, IDBUserHistoryService
    {
    }
}
