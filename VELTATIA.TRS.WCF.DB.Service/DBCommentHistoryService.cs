using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBCommentHistoryService served in process by CommentHistoryDBAccess.
    /// </summary>
    public class DBCommentHistoryService : CommentHistoryDBAccess, IDBCommentHistoryService
    {
    }
}
