using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBMetaDataEntriesService served in process by MetaDataEntriesDBAccess.
    /// </summary>
    public class DBMetaDataEntriesService : MetaDataEntriesDBAccess, IDBMetaDataEntriesService
    {
    }
}
