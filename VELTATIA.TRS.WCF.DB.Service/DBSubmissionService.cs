using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBSubmissionService served in process by SubmissionDBAccess.
    /// </summary>
    public class DBSubmissionService : SubmissionDBAccess, IDBSubmissionService
    {
    }
}
