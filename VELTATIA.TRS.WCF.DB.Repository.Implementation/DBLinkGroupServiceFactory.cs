using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Adds nothing to DBBaseFactory. It only binds the base to IDBLinkGroupService so it can be
    /// resolved as IDBLinkGroupServiceFactory.
    /// </summary>
    public class DBLinkGroupServiceFactory : DBBaseFactory<IDBLinkGroupService>, IDBLinkGroupServiceFactory
    {
    }
}
