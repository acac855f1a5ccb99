using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBRegistryService served in process by RegistryDBAccess.
    /// </summary>
    public class DBRegistryService : RegistryDBAccess, IDBRegistryService
    {
    }
}
