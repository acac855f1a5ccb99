/*
 * Forwards process-log reads and writes to a database service channel, one remote call per public
 * method. Each method times the call with a database run timer, creates its own channel from the
 * inherited DBServiceFactory, calls a single service operation with its arguments unchanged and
 * disposes the channel in a finally block. Exceptions are logged at error level with the method's
 * label and rethrown unchanged. Besides AddNew, the file holds five DataSet queries and one
 * bool-returning update, and no method depends on another being called first.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System.Reflection;
using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// DBProcessLogRepository class inherited from DBBaseRepository class
    /// </summary>
    public class DBProcessLogRepository : DBBaseRepository<IDBProcessLogServiceFactory, IDBProcessLogService>, IDBProcessLogRepository
    {
        /// <summary>
        /// Writes log for the process executed in application
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Ghi log dữ liệu báo cáo thực thi của job
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public long? AddNew(VelvovoProcesslog param)
        {
            // Declared null before the try so the finally block disposes the channel only when
            // CreateChannel succeeded.
            IDBProcessLogService dbService = null;

            // The timed scope covers channel creation, the call and disposal, because the finally
            // block runs inside the using block.
            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBProcessLogRepository function: AddNew"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // The nullable result of the service's AddNew is returned without checking it
                    // for null.
                    return dbService.AddNew(param);
                }
                catch (Exception exp)
                {
                    // Logged only when error logging is on; the bare throw keeps the original
                    // exception and stack trace for callers.
                    if (Log.IsErrorEnabled) Log.Error(@"AddNew threw exception: ", exp);
                    throw;
                }
                finally
                {
                    // Runs on success and on failure, so every channel created here is disposed
                    // before the method returns or throws.
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// GetProcessLogByJob
        /// </summary>
        /// <param name="jobKey"></param>
        /// <returns></returns>
        public DataSet GetProcessLogByJob(long jobKey)
        {
            IDBProcessLogService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBProcessLogRepository function: GetProcessLogByJob"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Maps to the service's one-argument query; the job key is passed on
                    // unchanged.
                    return dbService.Query1DataSet(jobKey);
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"GetProcessLogByJob threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// GetProcessLogByJobAndErrorType
        /// </summary>
        /// <param name="jobKey"></param>
        /// <param name="errorType"></param>
        /// <returns></returns>
        public DataSet GetProcessLogByJobAndErrorType(long jobKey, int errorType)
        {
            IDBProcessLogService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBProcessLogRepository function: GetProcessLogByJobAndErrorType"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Same as GetProcessLogByJob but uses the two-argument query, adding the error
                    // type as a second filter.
                    return dbService.Query2DataSet(jobKey, errorType);
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"GetProcessLogByJobAndErrorType threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// GetProcessLogs
        /// </summary>
        /// <param name="jobKey"></param>
        /// <param name="errorType"></param>
        /// <param name="processDate"></param>
        /// <returns></returns>
        public DataSet GetProcessLogs(long jobKey, int errorType, DateTime processDate)
        {
            IDBProcessLogService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBProcessLogRepository function: GetProcessLogs"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Uses the three-argument query, adding the process date to the job key and
                    // error type; the DateTime is sent exactly as given.
                    return dbService.Query3DataSet(jobKey, errorType, processDate);
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"GetProcessLogs threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// GetListProcessByAppID
        /// </summary>
        /// <param name="appID">string</param>
        /// <returns></returns>
        public DataSet GetListProcessByAppID(string appID, string stringSubID)
        {   
            IDBProcessLogService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBProcessLogRepository function: GetListProcessByAppID"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Both strings, including stringSubID, are passed to the service unchanged;
                    // null or empty values are not checked here.
                    return dbService.QueryGetListProcessWithAppID(appID, stringSubID);
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"GetListProcessByAppID threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// UpdateProcessLog
        /// </summary>
        /// <param name="jobID"></param>
        /// <param name="appID"></param>
        /// <param name="seqID"></param>
        /// <returns></returns>
        public bool UpdateProcessLog(long jobID, long appID, long seqID)
        {
            IDBProcessLogService dbService = null;
            
            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBProcessLogRepository function: UpdateProcessLog"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Returns the service's bool directly, so its meaning depends entirely on the
                    // service's QueryUpdatedProcessLog.
                    return dbService.QueryUpdatedProcessLog(jobID, appID, seqID);
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"UpdateProcessLog threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// GetProcessLogByLeafID
        /// </summary>
        /// <param name="appID">long</param>
        /// <param name="subID">long</param>
        /// <param name="leafID">string</param>
        /// <returns></returns>
        public DataSet GetProcessLogByLeafID(long appID, long subID, string leafID)
        {
            IDBProcessLogService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBProcessLogRepository function: GetProcessLogByLeafID"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // The two numeric ids and the string leaf id are sent unchanged, and the
                    // service's DataSet is returned as is.
                    return dbService.QueryProcessLogByLeafID(appID, subID, leafID);
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"GetProcessLogByLeafID threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }
    }
}
