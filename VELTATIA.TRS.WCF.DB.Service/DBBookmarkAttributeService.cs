using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBBookmarkAttributeService served in process by BookmarkAttributeDBAccess.
    /// </summary>
    public class DBBookmarkAttributeService : BookmarkAttributeDBAccess, IDBBookmarkAttributeService
    {
    }
}
