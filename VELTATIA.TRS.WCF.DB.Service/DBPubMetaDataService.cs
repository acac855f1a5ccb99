using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBPubMetaDataService served in process by PubMetaDataDBAccess.
    /// </summary>
    public class DBPubMetaDataService : PubMetaDataDBAccess, IDBPubMetaDataService
    {
    }
}
