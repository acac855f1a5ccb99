using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBJobQueueService served in process by JobQueueDBAccess.
    /// </summary>
    public class DBJobQueueService : JobQueueDBAccess, IDBJobQueueService
    {
    }
}
