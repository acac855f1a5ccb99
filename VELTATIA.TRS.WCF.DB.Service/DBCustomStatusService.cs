using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBCustomStatusService served in process by CustomStatusDBAccess.
    /// </summary>
    public class DBCustomStatusService : CustomStatusDBAccess, IDBCustomStatusService
    {
    }
}
