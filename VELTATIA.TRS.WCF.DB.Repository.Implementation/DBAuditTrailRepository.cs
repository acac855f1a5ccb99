/*
 * Forwards audit-trail writes and history reads to a service channel, opening a new channel for
 * each call. Each of the four methods wraps its work in a timing using block, gets a channel from
 * the inherited DBServiceFactory and returns the service's result unchanged. Any exception is
 * logged and rethrown, and the channel is disposed in finally. Apart from the static logger the
 * methods share no state, so they can be called in any order.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System;
using System.Data;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Adds, updates and deletes audit rows and reads history.
    /// </summary>
    public class DBAuditTrailRepository : DBBaseRepository<IDBAuditTrailServiceFactory, IDBAuditTrailService>, IDBAuditTrailRepository
    {
        /// <summary>
        /// Logger named after this class. It is shared by every instance and is also handed to each
        /// timer.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(LmHyperlinkAudittrail param)
        {
            // Declared outside try so that finally can reach it. It stays null when no channel was
            // obtained, and the null-conditional Dispose in finally allows for that.
            IDBAuditTrailService dBServiceRepository = null;
            // The label names the class and the method. The timer ends when the using block exits,
            // including when an exception is rethrown.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAuditTrailRepository function: AddNew"))
            {
                try
                {
                    dBServiceRepository = DBServiceFactory.CreateChannel();

                    // If CreateChannel returned null after a failed channel creation, this call
                    // throws and the catch below logs and rethrows it.
                    return dBServiceRepository.AddNew(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    // A bare throw keeps the original stack trace for the caller.
                    throw;
                }
                finally
                {
                    // Only this call's channel is disposed, not the factory, so later calls can
                    // still open new channels.
                    dBServiceRepository?.Dispose();
                }
            }
        }

        public long? Update(LmHyperlinkAudittrail param)
        {
            IDBAuditTrailService dBServiceRepository = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAuditTrailRepository function: Update"))
            {
                try
                {
                    dBServiceRepository = DBServiceFactory.CreateChannel();

                    return dBServiceRepository.Update(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dBServiceRepository?.Dispose();
                }
            }
        }

        public long? Delete(long param)
        {
            IDBAuditTrailService dBServiceRepository = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAuditTrailRepository function: Delete"))
            {
                try
                {
                    dBServiceRepository = DBServiceFactory.CreateChannel();

                    // The key is passed straight through, with no check here for zero or negative
                    // values.
                    return dBServiceRepository.Delete(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dBServiceRepository?.Dispose();
                }
            }
        }

        /// <summary>
        /// Each call opens a new channel and always releases it in the finally block, even when the
        /// query throws.
        /// </summary>
        public DataSet GetHistoryInfo(long documentKey, long contentKey, string groupName, long contentType, bool getAllInfo)
        {
            IDBAuditTrailService dBServiceRepository = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAuditTrailRepository function: GetHistoryInfo"))
            {
                try
                {
                    dBServiceRepository = DBServiceFactory.CreateChannel();

                    // documentKey, contentKey and contentType are all longs, so reordering them
                    // compiles. Pass them in the service's order.
                    return dBServiceRepository.Query5DataSet(documentKey, contentKey, groupName, contentType, getAllInfo);
                }
                catch (Exception ex)
                {
                    // The label names the public method, not Query5DataSet, so log entries match
                    // what the caller invoked.
                    if (Log.IsErrorEnabled) Log.Error("GetHistoryInfo threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dBServiceRepository?.Dispose();
                }
            }
        }
    }
}
