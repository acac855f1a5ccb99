/*
 * Empty subclass binding the base factory to the config service contract.
 */
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBConfigServiceFactory:DBBaseFactory<Contract.IDBConfigService>,IDBConfigServiceFactory
    {

    }
}
