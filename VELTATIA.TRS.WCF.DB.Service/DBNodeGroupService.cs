using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBNodeGroupService served in process by NodeGroupDBAccess.
    /// </summary>
    public class DBNodeGroupService : NodeGroupDBAccess, IDBNodeGroupService
    {
    }
}
