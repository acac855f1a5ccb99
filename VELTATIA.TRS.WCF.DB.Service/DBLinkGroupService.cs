using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBLinkGroupService served in process by LinkGroupDBAccess.
    /// </summary>
    public class DBLinkGroupService : LinkGroupDBAccess, IDBLinkGroupService
    {
    }
}
