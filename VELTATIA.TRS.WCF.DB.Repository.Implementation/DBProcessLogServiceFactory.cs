using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// DBProcessLogServiceFactory class inherited from DBBaseFactory class
    /// </summary>
    public class DBProcessLogServiceFactory : DBBaseFactory<IDBProcessLogService>, IDBProcessLogServiceFactory
    {
    }
}
