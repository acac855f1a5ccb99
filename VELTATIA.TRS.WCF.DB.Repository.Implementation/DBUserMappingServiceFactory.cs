/*
 * Binds the generic base factory to the user mapping service contract; adds nothing.
 */
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBUserMappingServiceFactory : DBBaseFactory<IDBUserMappingService>, IDBUserMappingServiceFactory
    {

    }
}
