using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBNodeHistoryService served in process by NodeHistoryDBAccess.
    /// </summary>
    public class DBNodeHistoryService : NodeHistoryDBAccess, IDBNodeHistoryService
    {
    }
}
