using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// The leaf history through IDBLeafNodeHistoryService, one channel per call.
    /// </summary>
    public class DBLeafNodeHistoryRepository : DBBaseRepository<IDBLeafNodeHistoryServiceFactory, IDBLeafNodeHistoryService>,
        IDBLeafNodeHistoryRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private T Call<T>(string name, Func<IDBLeafNodeHistoryService, T> call)
        {
            IDBLeafNodeHistoryService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: {nameof(DBLeafNodeHistoryRepository)} function: {name}"))
            {
                try
                {
                    dbService = ((IDBServiceFactory<IDBLeafNodeHistoryService>) DBServiceFactory).CreateChannel();
                    return call(dbService);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error(name + " threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbService?.Dispose();
                }
            }
        }

        public long? AddNew(EctdLeafnodehistory param)
        {
            return Call(nameof(AddNew), service => service.AddNew(param));
        }

        public DataSet GetLeafNodesHistory(long leafNodeKey)
        {
            return Call(nameof(GetLeafNodesHistory), service => ((IDBAccess) service).Query1DataSet(leafNodeKey));
        }

        public DataSet GetHistoryLeafListByAppId(long applicationId)
        {
            return Call(nameof(GetHistoryLeafListByAppId), service => service.GetHistoryLeafListByAppId(applicationId));
        }
    }
}
