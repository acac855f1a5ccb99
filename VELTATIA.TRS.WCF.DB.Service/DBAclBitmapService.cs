using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBAclBitmapService served in process by AclBitmapDBAccess.
    /// </summary>
    public class DBAclBitmapService : AclBitmapDBAccess, IDBAclBitmapService
    {
    }
}
