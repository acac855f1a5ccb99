using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBMetaDataMasterService served in process by MetaDataMasterDBAccess.
    /// </summary>
    public class DBMetaDataMasterService : MetaDataMasterDBAccess, IDBMetaDataMasterService
    {
    }
}
