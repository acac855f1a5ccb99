/*
 * Fixes IDBServiceFactory<T> to IDBMetaDataEntriesService, so CreateChannel returns that contract.
 */
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBMetaDataEntriesServiceFactory : IDBServiceFactory<IDBMetaDataEntriesService>
    {
    }
}
