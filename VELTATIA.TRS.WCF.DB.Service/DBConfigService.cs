using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBConfigService served in process by ConfigDBAccess.
    /// </summary>
    public class DBConfigService : ConfigDBAccess, IDBConfigService
    {
    }
}
