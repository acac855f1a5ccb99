using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBPubTemplateService served in process by PubTemplateDBAccess.
    /// </summary>
    public class DBPubTemplateService : PubTemplateDBAccess, IDBPubTemplateService
    {
    }
}
