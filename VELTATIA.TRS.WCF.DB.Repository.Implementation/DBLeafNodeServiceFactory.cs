/*
 * Binds the shared base factory to the IDBLeafNodeService contract and exposes it as
 * IDBLeafNodeServiceFactory, adding no behavior of its own.
 */
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Implementation;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBLeafNodeServiceFactory : DBBaseFactory<IDBLeafNodeService>, IDBLeafNodeServiceFactory
    {
        #region [ CTORS ]
        public DBLeafNodeServiceFactory() : base()
        {
        }
        #endregion
    }
}
