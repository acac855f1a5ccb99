using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBProfileService served in process by ProfileDBAccess.
    /// </summary>
    public class DBProfileService : ProfileDBAccess, IDBProfileService
    {
    }
}
