using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBTableEntryNodesService served in process by TableEntryNodesDBAccess.
    /// </summary>
    public class DBTableEntryNodesService : TableEntryNodesDBAccess, IDBTableEntryNodesService
    {
    }
}
