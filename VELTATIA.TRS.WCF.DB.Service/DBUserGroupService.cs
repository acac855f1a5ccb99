using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBUserGroupService served in process by UserGroupDBAccess.
    /// </summary>
    public class DBUserGroupService : UserGroupDBAccess, IDBUserGroupService
    {
    }
}
