/*
 * An empty subclass where DBBaseFactory, closed over IDBApplicationHistoryService, does all the
 * work, typed as IDBApplicationHistoryServiceFactory.
 */
#region

using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

#endregion

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBApplicationHistoryServiceFactory : DBBaseFactory<IDBApplicationHistoryService>, IDBApplicationHistoryServiceFactory
    {}
}
