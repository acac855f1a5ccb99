using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBJobQueueHistoryService served in process by JobQueueHistoryDBAccess.
    /// </summary>
    public class DBJobQueueHistoryService : JobQueueHistoryDBAccess, IDBJobQueueHistoryService
    {
    }
}
