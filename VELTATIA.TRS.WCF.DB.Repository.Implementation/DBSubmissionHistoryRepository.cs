/*
 * Passes submission history requests through to a database service contract, opening a fresh
 * channel from the inherited DBServiceFactory on each call instead of keeping a proxy between
 * calls. Apart from the factory, the only state the methods share is the static logger. Each
 * working method follows the same sequence: start a database timer, create the channel, make a
 * single service call, log any error, and dispose the channel. The timer encloses the whole try
 * block, so the time it records covers channel creation, the service call and the disposal done in
 * finally.
 */
using System;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using System.Data;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Contract;
using System.Reflection;
using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Follows the same pattern as the activity repository: one channel per call, timed, errors
    /// logged and rethrown, channel disposed in finally.
    /// </summary>
    public class DBSubmissionHistoryRepository : DBBaseRepository<IDBSubmissionHistoryServiceFactory, VELTATIA.TRS.WCF.DB.Contract.IDBSubmissionHistoryService>, IDBSubmissionHistoryRepository
    {
        /// <summary>
        /// A single logger serves every instance and is named after this type. The methods check
        /// IsErrorEnabled before they write to it.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region IRepository Members

        /// <summary>
        /// Passes param to the service without changing it, and returns the service's nullable key
        /// unchanged.
        /// </summary>
        public long? AddNew(EctdSubmissionhistory param)
        {
            // Kept null until CreateChannel succeeds, so a failed creation leaves nothing to
            // dispose.
            VELTATIA.TRS.WCF.DB.Contract.IDBSubmissionHistoryService proxy = null;

            // The timer is disposed after the finally block has run, so the recorded duration
            // includes the channel's Dispose as well as the call itself.
            using (LogTimerFactory.DatabaseRunTimer(
                Log, "Class: DBSubmissionHistoryRepository function: AddNew"))
            {
                try
                {
                    proxy = this.DBServiceFactory.CreateChannel();
                    // Adding goes through the channel's generic IRepository view. If the channel
                    // lacks it, the cast fails inside the try and is logged and rethrown.
                    return ((IRepository<EctdSubmissionhistory>)proxy).AddNew(param);
                }
                catch (Exception e)
                {
                    // This guard controls only whether the error is written. The exception is
                    // rethrown whatever the log level is.
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", e);
                    // A bare throw keeps the original stack trace. Writing throw e would restart
                    // the trace at this line.
                    throw;
                }
                finally
                {
                    // proxy is still null when CreateChannel throws, and this check covers that
                    // case. Dispose releases the channel whether the call returned or threw.
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }

        public EctdSubmissionhistory Find(long param)
        {
            throw new NotImplementedException();
        }

        public long? Update(EctdSubmissionhistory param)
        {
            throw new NotImplementedException();
        }

        public long? Delete(long param)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region ISubmissionHistoryDBAccess Members

        /// <summary>
        /// Returns the DataSet built by the service for the single submissionKey, with no filtering
        /// or reshaping here.
        /// </summary>
        public DataSet GetSubmissionHistory(long submissionKey)
        {
            VELTATIA.TRS.WCF.DB.Contract.IDBSubmissionHistoryService proxy = null;

            using (LogTimerFactory.DatabaseRunTimer(
                Log, "Class: DBSubmissionHistoryRepository function: GetSubmissionHistory"))
            {
                try
                {
                    proxy = this.DBServiceFactory.CreateChannel();
                    // History is read through the generic IDBAccess query, with the submission key
                    // as its only argument.
                    return proxy.Query1DataSet(submissionKey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionHistory threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }

        #endregion

        /// <summary>
        /// The two arrays are separate arguments, one of submission keys and one of resource ids.
        /// This code does not check or pair them before sending.
        /// </summary>
        public DataSet GetArchivedHistoryBySubmissionKeysAndResourceIds(long[] submissionKeys, string[] stringResourceIds)
        {
            VELTATIA.TRS.WCF.DB.Contract.IDBSubmissionHistoryService proxy = null;

            using (LogTimerFactory.DatabaseRunTimer(
                Log, "Class: DBSubmissionHistoryRepository function: GetArchivedHistoryBySubmissionKeysAndResourceIds"))
            {
                try
                {
                    proxy = this.DBServiceFactory.CreateChannel();
                    // This call is on the contract itself, so no cast is needed. Both arrays go to
                    // the service unchanged.
                    return proxy.GetArchivedHistoryBySubmissionKeysAndResourceIds(submissionKeys, stringResourceIds);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetArchivedHistoryBySubmissionKeysAndResourceIds threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }

        /// <summary>
        /// Callers that omit includeDeleted send false to the service.
        /// </summary>
        public DataSet GetAchiveInformationForAllApplication(string[] stringResourceIds, bool includeDeleted=false)
        {
            VELTATIA.TRS.WCF.DB.Contract.IDBSubmissionHistoryService proxy = null;

            using (LogTimerFactory.DatabaseRunTimer(
                Log, "Class: DBSubmissionHistoryRepository function: GetArchivedHistoryBySubmissionKeysAndResourceIds"))
            {
                try
                {
                    proxy = this.DBServiceFactory.CreateChannel();
                    // includeDeleted goes to the service exactly as received, together with the
                    // resource ids.
                    return proxy.GetAchiveInformationForAllApplication(stringResourceIds, includeDeleted);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAchiveInformationForAllApplication threw exception: ", e);
                    throw;
                }
                finally
                {
                    // Every service method here ends with this same disposal step, so any new
                    // method should keep the proxy null until CreateChannel succeeds.
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }
    }
}
