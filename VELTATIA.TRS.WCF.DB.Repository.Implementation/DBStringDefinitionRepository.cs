/*
 * Declares no members of its own. Everything it offers comes from DBBaseRepository bound to the
 * string-definition service and factory.
 */
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;


namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBStringDefinitionRepository : DBBaseRepository<IDBStringDefinitionServiceFactory, IDBStringDefinitionService>, IDBStringDefinitionRepository
    {
    }
}
