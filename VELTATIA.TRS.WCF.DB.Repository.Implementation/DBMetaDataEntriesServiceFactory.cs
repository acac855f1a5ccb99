using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Adds nothing to DBBaseFactory. It only binds the base to IDBMetaDataEntriesService so it can
    /// be resolved as IDBMetaDataEntriesServiceFactory.
    /// </summary>
    public class DBMetaDataEntriesServiceFactory : DBBaseFactory<IDBMetaDataEntriesService>, IDBMetaDataEntriesServiceFactory
    {
    }
}
