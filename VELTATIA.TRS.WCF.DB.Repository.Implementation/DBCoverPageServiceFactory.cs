/*
 * Empty subclass that binds the base factory to the cover page contract.
 */
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBCoverPageServiceFactory : DBBaseFactory<Contract.IDBCoverPageService>, IDBCoverPageServiceFactory
    {

    }
}
