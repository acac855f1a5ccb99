using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBEctdVAppNodeHistoryService served in process by EctdVAppNodeHistoryDBAccess.
    /// </summary>
    public class DBEctdVAppNodeHistoryService : EctdVAppNodeHistoryDBAccess, IDBEctdVAppNodeHistoryService
    {
    }
}
