using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBExplorerService served in process by ExplorerDBAccess.
    /// </summary>
    public class DBExplorerService : ExplorerDBAccess, IDBExplorerService
    {
    }
}
