using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBMetaDataNameService served in process by MetaDataNameDBAccess.
    /// </summary>
    public class DBMetaDataNameService : MetaDataNameDBAccess, IDBMetaDataNameService
    {
    }
}
