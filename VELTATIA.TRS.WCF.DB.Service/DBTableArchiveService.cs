using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBTableArchiveService served in process by TableArchiveDBAccess.
    /// </summary>
    public class DBTableArchiveService : TableArchiveDBAccess, IDBTableArchiveService
    {
    }
}
