/*
 * Binds the folder node lock service contract to the shared base channel factory, adding no
 * members.
 */
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBFolderNodeLockServiceFactory : DBBaseFactory<IDBFolderNodeLockService>, IDBFolderNodeLockServiceFactory
    {
    }
}
