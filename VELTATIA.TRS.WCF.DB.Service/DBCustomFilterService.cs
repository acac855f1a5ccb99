using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBCustomFilterService served in process by CustomFilterDBAccess.
    /// </summary>
    public class DBCustomFilterService : CustomFilterDBAccess, IDBCustomFilterService
    {
    }
}
