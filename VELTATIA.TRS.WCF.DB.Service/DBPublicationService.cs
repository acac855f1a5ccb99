using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBPublicationService served in process by PublicationDBAccess.
    /// </summary>
    public class DBPublicationService : PublicationDBAccess, IDBPublicationService
    {
    }
}
