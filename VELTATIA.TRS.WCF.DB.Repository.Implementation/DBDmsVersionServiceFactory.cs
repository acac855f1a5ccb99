using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// All behaviour is inherited from DBBaseFactory&lt;IDBDmsVersionService&gt;; this class only
    /// adds the interface.
    /// </summary>
    public class DBDmsVersionServiceFactory : DBBaseFactory<IDBDmsVersionService>, IDBDmsVersionServiceFactory
    {

    }
}
