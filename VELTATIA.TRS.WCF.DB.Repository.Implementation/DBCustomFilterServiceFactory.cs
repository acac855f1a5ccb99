/*
 * Empty subclass that binds the base factory to the custom filter contract.
 */
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBCustomFilterServiceFactory : DBBaseFactory<Contract.IDBCustomFilterService>, IDBCustomFilterServiceFactory
    {

    }
}
