using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBMetaDataValueService served in process by MetaDataValueDBAccess.
    /// </summary>
    public class DBMetaDataValueService : MetaDataValueDBAccess, IDBMetaDataValueService
    {
    }
}
