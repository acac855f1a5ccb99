using System;
using log4net;
using System.Reflection;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBRemoteFileManagerHistoryRepository : DBBaseRepository<IDBRemoteFileManagerHistoryServiceFactory, IDBRemoteFileManagerHistoryService>, IDBRemoteFileManagerHistoryRepository
    {
        #region Repository implementation
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(VelvovoRemoteFileManagerHistory param)
        {
            IDBRemoteFileManagerHistoryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBRemoteFileManagerHistoryRepository function AddNew")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.AddNew(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew throw exception", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        public DataTable GetRemoteFileManagerHistoryReport(int actionCode, string userName, DateTime startDate, DateTime endDate)
        {
            IDBRemoteFileManagerHistoryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBRemoteFileManagerHistoryRepository function: GetRemoteFileManagerHistoryReport")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Query4DataTable(actionCode, userName, startDate, endDate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetRemoteFileManagerHistoryReport threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        #endregion
    }
}
