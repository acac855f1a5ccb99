using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBMissingDataHistoryService served in process by MissingDataHistoryDBAccess.
    /// </summary>
    public class DBMissingDataHistoryService : MissingDataHistoryDBAccess, IDBMissingDataHistoryService
    {
    }
}
