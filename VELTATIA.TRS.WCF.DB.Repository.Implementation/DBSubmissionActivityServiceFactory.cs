/*
 * Sets DBBaseFactory to the IDBSubmissionActivityService contract and adds no members of its own,
 * matching the factory interface the activity repository is typed on.
 */
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBSubmissionActivityServiceFactory : DBBaseFactory<IDBSubmissionActivityService>, IDBSubmissionActivityServiceFactory
    {
    }
}
