using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBBookmarkRelationshipService served in process by BookmarkRelationshipDBAccess.
    /// </summary>
    public class DBBookmarkRelationshipService : BookmarkRelationshipDBAccess, IDBBookmarkRelationshipService
    {
    }
}
