/*
 * Stores, fetches, changes and removes saved custom filters through a remote service, and lists a
 * user's filters as a DataSet. Every method follows one sequence. It opens a database timing
 * scope, builds a channel from the inherited DBServiceFactory and makes a single call. It then
 * logs and rethrows any exception and disposes the channel in finally. Find is the only method
 * here that returns one typed record; the others return a nullable long or a DataSet straight from
 * the service.
 */
using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Through the type arguments, the base class provides DBServiceFactory, whose CreateChannel
    /// yields IDBCustomFilterService.
    /// </summary>
    public class DBCustomFilterRepository: DBBaseRepository<IDBCustomFilterServiceFactory, Contract.IDBCustomFilterService>, IDBCustomFilterRepository
    {
        /// <summary>
        /// One logger for the class, named after the type whose static initializer calls
        /// GetCurrentMethod.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region "repository methods"

        /// <summary>
        /// The EctdCustomfilter is not validated here; null or incomplete objects reach the service
        /// as given.
        /// </summary>
        public long? AddNew(EctdCustomfilter param)
        {
            // Null until a channel exists, which lets finally dispose only a channel that was
            // actually created.
            Contract.IDBCustomFilterService iDbCustomFilterService = null;
            // Disposed after the finally block, so timing includes channel setup and teardown.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCustomFilterRepository function: AddNew"))
            {
                try
                {
                    iDbCustomFilterService = DBServiceFactory.CreateChannel();
                    // Evaluated before finally runs, so the value is already held when the channel
                    // is disposed.
                    return iDbCustomFilterService.AddNew(param);
                }
                catch (Exception e)
                {
                    // The IsErrorEnabled check skips the Error call entirely when the error level
                    // is off.
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", e);
                    // The same exception is rethrown with its stack trace, so the caller still
                    // sees the failure.
                    throw;
                }
                finally
                {
                    // Reached on success and failure; each call releases its own channel, and none
                    // is cached for the next call.
                    iDbCustomFilterService?.Dispose();
                }
            }
        }

        /// <summary>
        /// Looks up one filter by key and returns the service's result unchanged, null included if
        /// that is what the service sends.
        /// </summary>
        public EctdCustomfilter Find(long customfilterKey)
        {
            Contract.IDBCustomFilterService iDbCustomFilterService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCustomFilterRepository function: Find"))
            {
                try
                {
                    iDbCustomFilterService = DBServiceFactory.CreateChannel();
                    return iDbCustomFilterService.Find(customfilterKey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", e);
                    throw;
                }
                finally
                {
                    iDbCustomFilterService?.Dispose();
                }
            }
        }

        /// <summary>
        /// Same sequence as AddNew, with the service's Update call.
        /// </summary>
        public long? Update(EctdCustomfilter param)
        {
            Contract.IDBCustomFilterService iDbCustomFilterService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCustomFilterRepository function: Update"))
            {
                try
                {
                    iDbCustomFilterService = DBServiceFactory.CreateChannel();
                    return iDbCustomFilterService.Update(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", e);
                    throw;
                }
                finally
                {
                    iDbCustomFilterService?.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes by customfilterKey; there is no range check, so zero or negative keys are passed
        /// on.
        /// </summary>
        public long? Delete(long customfilterKey)
        {
            Contract.IDBCustomFilterService iDbCustomFilterService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCustomFilterRepository function: Delete"))
            {
                try
                {
                    iDbCustomFilterService = DBServiceFactory.CreateChannel();
                    return iDbCustomFilterService.Delete(customfilterKey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", e);
                    throw;
                }
                finally
                {
                    iDbCustomFilterService?.Dispose();
                }
            }
        }

        #endregion

        #region "Access LAYER methods"
        public DataSet GetCustomfilterByUserkey(long userkey)
        {
            Contract.IDBCustomFilterService iDbCustomFilterService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCustomFilterRepository function: GetCustomfilterByUserkey"))
            {
                try
                {
                    iDbCustomFilterService = DBServiceFactory.CreateChannel();
                    // userkey becomes the only argument of the service's Query1DataSet; its
                    // DataSet is returned to the caller as is.
                    return iDbCustomFilterService.Query1DataSet(userkey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetCustomfilterByUserkey threw exception: ", e);
                    throw;
                }
                finally
                {
                    iDbCustomFilterService?.Dispose();
                }
            }
        }
        #endregion
    }
}
