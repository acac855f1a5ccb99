using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBPropertyService served in process by PropertyDBAccess.
    /// </summary>
    public class DBPropertyService : PropertyDBAccess, IDBPropertyService
    {
    }
}
