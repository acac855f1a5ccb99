using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBSubmissionHistoryService served in process by SubmissionHistoryDBAccess.
    /// </summary>
    public class DBSubmissionHistoryService : SubmissionHistoryDBAccess, IDBSubmissionHistoryService
    {
    }
}
