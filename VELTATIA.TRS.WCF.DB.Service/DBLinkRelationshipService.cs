using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBLinkRelationshipService served in process by LinkRelationshipDBAccess.
    /// </summary>
    public class DBLinkRelationshipService : LinkRelationshipDBAccess, IDBLinkRelationshipService
    {
    }
}
