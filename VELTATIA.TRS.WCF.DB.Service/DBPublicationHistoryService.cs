using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBPublicationHistoryService served in process by PublicationHistoryDBAccess.
    /// </summary>
    public class DBPublicationHistoryService : PublicationHistoryDBAccess, IDBPublicationHistoryService
    {
    }
}
