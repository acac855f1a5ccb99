using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBMyReviewService served in process by MyReviewDBAccess.
    /// </summary>
    public class DBMyReviewService : MyReviewDBAccess, IDBMyReviewService
    {
    }
}
