using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBFolderNodeLockService served in process by FolderNodeLockDBAccess.
    /// </summary>
    public class DBFolderNodeLockService : FolderNodeLockDBAccess, IDBFolderNodeLockService
    {
    }
}
