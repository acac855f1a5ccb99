using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBCommentService served in process by CommentDBAccess.
    /// </summary>
    public class DBCommentService : CommentDBAccess, IDBCommentService
    {
    }
}
