using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBRegistryValueService served in process by RegistryValueDBAccess.
    /// </summary>
    public class DBRegistryValueService : RegistryValueDBAccess, IDBRegistryValueService
    {
    }
}
