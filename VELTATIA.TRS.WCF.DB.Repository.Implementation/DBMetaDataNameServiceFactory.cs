using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Adds nothing to DBBaseFactory. It only binds the base to IDBMetaDataNameService so it can be
    /// resolved as IDBMetaDataNameServiceFactory.
    /// </summary>
    public class DBMetaDataNameServiceFactory : DBBaseFactory<IDBMetaDataNameService>, IDBMetaDataNameServiceFactory
    {
    }
}
