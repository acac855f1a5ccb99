/*
 * Ties DBBaseFactory to IDBStringDefinitionService and exposes it as
 * IDBStringDefinitionServiceFactory, adding no members.
 */
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBStringDefinitionServiceFactory : DBBaseFactory<IDBStringDefinitionService>, IDBStringDefinitionServiceFactory
    {      
    }
}
