/*
 * Forwards each leaf node history call to the service, wrapped by the inherited CallService
 * together with the calling method's name.
 */
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// The leaf history through IDBLeafNodeHistoryService, one channel per call.
    /// </summary>
    public class DBLeafNodeHistoryRepository : DBBaseRepository<IDBLeafNodeHistoryServiceFactory, IDBLeafNodeHistoryService>,
        IDBLeafNodeHistoryRepository
    {
        public long? AddNew(EctdLeafnodehistory param)
        {
            // The lambda captures param, so CallService only has to supply the service instance;
            // whatever CallService returns goes back to the caller.
            return CallService(nameof(AddNew), service => service.AddNew(param));
        }

        public DataSet GetLeafNodesHistory(long leafNodeKey)
        {
            // The repository's GetLeafNodesHistory calls the service's Query1DataSet, so the two
            // names differ, and a search for one will not find the other.
            return CallService(nameof(GetLeafNodesHistory), service => service.Query1DataSet(leafNodeKey));
        }

        public DataSet GetHistoryLeafListByAppId(long applicationId)
        {
            return CallService(nameof(GetHistoryLeafListByAppId), service => service.GetHistoryLeafListByAppId(applicationId));
        }
    }
}
