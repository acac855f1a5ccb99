using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBLeafNodeHistoryService served in process by LeafNodeHistoryDBAccess.
    /// </summary>
    public class DBLeafNodeHistoryService : LeafNodeHistoryDBAccess, IDBLeafNodeHistoryService
    {
    }
}
