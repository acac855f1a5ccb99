using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBBookmarkService served in process by BookmarkDBAccess.
    /// </summary>
    public class DBBookmarkService : BookmarkDBAccess, IDBBookmarkService
    {
    }
}
