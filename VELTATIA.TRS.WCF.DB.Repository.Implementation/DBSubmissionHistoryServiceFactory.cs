/*
 * Sets DBBaseFactory to the IDBSubmissionHistoryService contract and implements
 * IDBSubmissionHistoryServiceFactory, adding no members of its own.
 */
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBSubmissionHistoryServiceFactory : DBBaseFactory<IDBSubmissionHistoryService>, IDBSubmissionHistoryServiceFactory
    {
    }
}
