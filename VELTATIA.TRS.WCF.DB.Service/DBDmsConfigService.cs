using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBDmsConfigService served in process by DmsConfigDBAccess.
    /// </summary>
    public class DBDmsConfigService : DmsConfigDBAccess, IDBDmsConfigService
    {
    }
}
