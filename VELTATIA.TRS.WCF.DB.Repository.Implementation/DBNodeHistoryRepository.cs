/*
 * Gives node-history access through the same per-call channel pattern as the node-group
 * repository. Each method takes a fresh IDBNodeHistoryService from DBServiceFactory, passes its
 * arguments straight to one service method, times the exchange with the class logger, logs and
 * rethrows any failure, and disposes the channel in finally. The methods share only the static
 * logger, so they do not depend on each other or on call order.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBNodeHistoryRepository : DBBaseRepository<IDBNodeHistoryServiceFactory, IDBNodeHistoryService>, IDBNodeHistoryRepository
    {
        #region Members
        /// <summary>
        /// Created in the type initializer, so DeclaringType is DBNodeHistoryRepository and the
        /// logger carries that class's name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        /// <summary>
        /// Passes the history record to the service's AddNew and returns its nullable long result
        /// unchanged.
        /// </summary>
        public long? AddNew(IpubNodehistory param)
        {
            IDBNodeHistoryService methodRuntime = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeHistoryRepository function: AddNew"))
            {
                try
                {
                    methodRuntime = DBServiceFactory.CreateChannel();
                    return methodRuntime.AddNew(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    // The null-conditional call skips disposal when CreateChannel threw before
                    // assigning; Dispose is called directly because this service contract exposes
                    // it.
                    methodRuntime?.Dispose();
                }
            }
        }

        /// <summary>
        /// Hands the single key to Query1DataTable and returns that DataTable as it comes.
        /// </summary>
        public DataTable GetAllForPub(long param)
        {
            IDBNodeHistoryService methodRuntime = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeHistoryRepository function: GetAllForPub"))
            {
                try
                {
                    methodRuntime = DBServiceFactory.CreateChannel();
                    return methodRuntime.Query1DataTable(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllForPub threw exception: ", ex);
                    throw;
                }
                finally
                {
                    methodRuntime?.Dispose();
                }
            }
        }

        /// <summary>
        /// Forwards all six filters, in declaration order, to Query6DataTable; no dates or strings
        /// are checked or adjusted before the call.
        /// </summary>
        public DataTable GetNodeHistoryForReport(int actionCode, string publication, string volume, string userName, DateTime startDate, DateTime endDate)
        {
            IDBNodeHistoryService methodRuntime = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeHistoryRepository function: GetNodeHistoryForReport"))
            {
                try
                {
                    methodRuntime = DBServiceFactory.CreateChannel();
                    return methodRuntime.Query6DataTable(actionCode, publication, volume, userName, startDate, endDate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetNodeHistoryForReport threw exception: ", ex);
                    throw;
                }
                finally
                {
                    methodRuntime?.Dispose();
                }
            }
        }
    }
}
