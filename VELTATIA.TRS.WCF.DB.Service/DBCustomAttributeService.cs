using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBCustomAttributeService served in process by CustomAttributeDBAccess.
    /// </summary>
    public class DBCustomAttributeService : CustomAttributeDBAccess, IDBCustomAttributeService
    {
    }
}
