using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBPropertyValueService served in process by PropertyValueDBAccess.
    /// </summary>
    public class DBPropertyValueService : PropertyValueDBAccess, IDBPropertyValueService
    {
    }
}
