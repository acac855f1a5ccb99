/*
 * Closes the generic DBBaseFactory over IDBAclEntryService and adds no members of its own.
 */
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;


namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBAclEntryServiceFactory : DBBaseFactory<IDBAclEntryService>, IDBAclEntryServiceFactory
    {
    }
}
