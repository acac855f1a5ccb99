/*
 * Forwards user history calls to a service channel and returns the results unchanged. Each working
 * method asks the inherited DBServiceFactory for a fresh channel, makes one call on it, and
 * disposes it in a finally block. All of this runs inside a timer scope labelled with the class
 * and method name. Failures are logged at error level and rethrown, so callers see the original
 * exception. Only the static logger is kept between calls; Find, Update and Delete are not
 * supported and throw.
 */
using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBUserHistoryRepository : DBBaseRepository<IDBUserHistoryServiceFactory, IDBUserHistoryService>, IDBUserHistoryRepository
    {
        /// <summary>
        /// Logger named after the declaring type, resolved once through reflection; every method
        /// here sends its timer output and error entries to it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #region IDBUserHistoryRepository Members

        /// <summary>
        /// Adds a user history entry
        /// </summary>
        /// <param name="param">User history entry</param>
        /// <returns></returns>
        public long? AddNew(VelvovoUserhistory param)
        {
            // Starts as null so the finally block can tell whether CreateChannel succeeded; if
            // creation throws, there is nothing to dispose.
            IDBUserHistoryService channel = null;

            // The timer is disposed when the using block ends, after the finally has disposed the
            // channel, so the measured time covers channel creation, the call and the disposal.
            // For this method the label reads "Class: DBUserHistoryRepository function: AddNew".
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserHistoryRepository function: "
                + MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    // The service's result, possibly null, is returned as it is; the return value
                    // is fixed before the finally block disposes the channel.
                    return channel.AddNew(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("AddNew threw exception: ", ex);
                    }
                    // A bare throw keeps the original stack trace for the caller.
                    throw;
                }
                finally
                {
                    // Runs on both the success and the failure path, so the channel is released
                    // whether the call returns or throws.
                    if (channel != null)
                    channel.Dispose();
                }
            }
        }
        /// <summary>
        /// Not backed by the service: every call throws NotSupportedException, as Update and Delete
        /// below also do.
        /// </summary>
        public VELTATIA.TRS.Common.Data.Domain.VelvovoUserhistory Find(long param)
        {
            throw new System.NotSupportedException();
        }

        public long? Update(VELTATIA.TRS.Common.Data.Domain.VelvovoUserhistory param)
        {
            throw new System.NotSupportedException();
        }

        public long? Delete(long param)
        {
            throw new System.NotSupportedException();
        }


        /// <summary>
        /// Same create, call, dispose pattern as AddNew, returning the DataSet that GetUserHistory
        /// produces for the given user key.
        /// </summary>
        public DataSet GetUserHistory(long userKey)
        {
            IDBUserHistoryService channel = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserHistoryRepository function: "
                + MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.GetUserHistory(userKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetUserHistory threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }

        /// <summary>
        /// Only the user key is passed to Query1DataSet; the DataSet it returns is not processed
        /// further.
        /// </summary>
        public DataSet GetUserHistoryByIdAndName(long userKey)
        {
            IDBUserHistoryService channel = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserHistoryRepository function: "
                + MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Query1DataSet(userKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetUserHistoryByIdAndName threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }

        // Get user history for Report Page 
        public DataTable GetUserHistoryForReport(int actionCode, string userName, DateTime startDate, DateTime endDate)
        {
            IDBUserHistoryService channel = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserHistoryRepository function: "
                + MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    // All four filters are passed on unchanged and in the same order; the date
                    // range is not checked here, so the service decides what an end date earlier
                    // than the start date yields.
                    return channel.Query4DataTable(actionCode, userName, startDate, endDate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetUserHistoryForReport threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }

        public DataTable GetUserHistoryLogOnOffForReport(string productName, DateTime startDate, DateTime endDate)
        {
            IDBUserHistoryService channel = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserHistoryRepository function: "
                + MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    // The product name and the date range go to Query3DataTable without
                    // validation; a null product name reaches the service as null.
                    return channel.Query3DataTable(productName, startDate, endDate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetUserHistoryLogOnOffForReport threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }

        #endregion
    }
}
