/*
 * Fixes IDBServiceFactory<T> to IDBLinkGroupService, so CreateChannel returns that contract.
 */
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBLinkGroupServiceFactory : IDBServiceFactory<IDBLinkGroupService>
    {
    }
}
