using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBSubmissionActivityService served in process by SubmissionActivityDBAccess.
    /// </summary>
    public class DBSubmissionActivityService : SubmissionActivityDBAccess, IDBSubmissionActivityService
    {
    }
}
