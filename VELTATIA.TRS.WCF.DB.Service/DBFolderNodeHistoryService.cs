using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBFolderNodeHistoryService served in process by FolderNodeHistoryDBAccess.
    /// </summary>
    public class DBFolderNodeHistoryService : FolderNodeHistoryDBAccess, IDBFolderNodeHistoryService
    {
    }
}
