/*
 * Empty subclass binding the base factory to the custom attribute service contract.
 */
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBCustomAttributeServiceFactory : DBBaseFactory<Contract.IDBCustomAttributeService>, IDBCustomAttributeServiceFactory
    {

    }
}
