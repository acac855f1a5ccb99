/*
 * Binds the shared base factory to the IDBLinkAttributeService contract as
 * IDBLinkAttributeServiceFactory, adding only a parameterless constructor that chains to the base.
 */
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Implementation;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBLinkAttributeServiceFactory : DBBaseFactory<IDBLinkAttributeService>, IDBLinkAttributeServiceFactory
    {
        #region [ CTORS ]
        public DBLinkAttributeServiceFactory() : base()
        {
        }
        #endregion
    }
}
