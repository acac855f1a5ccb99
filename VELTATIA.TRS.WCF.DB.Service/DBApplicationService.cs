using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBApplicationService served in process by ApplicationDBAccess.
    /// </summary>
    public class DBApplicationService : ApplicationDBAccess, IDBApplicationService
    {
    }
}
