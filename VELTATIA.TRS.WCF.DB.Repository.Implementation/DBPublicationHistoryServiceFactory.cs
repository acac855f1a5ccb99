/*
 * Closes the generic channel factory base over IDBPublicationHistoryService and declares nothing
 * else.
 */
namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    using VELTATIA.TRS.WCF.DB.Contract;
    using VELTATIA.TRS.WCF.DB.Repository.Interface;

    public class DBPublicationHistoryServiceFactory : DBBaseFactory<IDBPublicationHistoryService>,
        IDBPublicationHistoryServiceFactory
    {
    }
}
