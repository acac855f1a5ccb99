using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBBookmarkGroupService served in process by BookmarkGroupDBAccess.
    /// </summary>
    public class DBBookmarkGroupService : BookmarkGroupDBAccess, IDBBookmarkGroupService
    {
    }
}
