using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBMissingDataService served in process by MissingDataDBAccess.
    /// </summary>
    public class DBMissingDataService : MissingDataDBAccess, IDBMissingDataService
    {
    }
}
