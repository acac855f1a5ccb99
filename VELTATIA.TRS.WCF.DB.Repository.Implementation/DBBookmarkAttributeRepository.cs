/*
 * Wraps a remote bookmark-attribute service as a repository. Each public method opens a
 * database-run timing scope, creates a new service channel through the inherited DBServiceFactory,
 * makes one call on it and returns that call's result unchanged. A failure is logged at error
 * level and rethrown, and the channel is disposed in a finally block whether or not the call
 * succeeded. The only state shared between calls is the static logger, so the methods can be
 * called in any order, and each call opens its own channel.
 */
using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Logging;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBBookmarkAttributeRepository : DBBaseRepository<IDBBookmarkAttributeServiceFactory, IDBBookmarkAttributeService>, IDBBookmarkAttributeRepository
    {
        /// <summary>
        /// Holds one logger per class, named from the type that declares this static initializer,
        /// so entries from this repository can be filtered apart from the group and relationship
        /// repositories.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Forwards the new attribute object to the service and returns its long? result as is,
        /// including null; param is neither checked nor interpreted here.
        /// </summary>
        public long? AddNew(LmBookmarkattribute param)
        {
            // The timer scope encloses the try/finally, so the measured time covers channel
            // creation, the call and channel disposal; the label names the class and method in the
            // timing log.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkAttributeRepository function: AddNew"))
            {
                // Starts as null so the finally block can tell whether CreateChannel returned a
                // channel; if CreateChannel throws, there is nothing to dispose.
                IDBBookmarkAttributeService dbService = null;

                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.AddNew(param);
                }
                catch (Exception ex)
                {
                    // The IsErrorEnabled check skips the log call when error logging is off; the
                    // bare throw rethrows the same exception with its original stack trace, so
                    // callers see the service failure itself, not a wrapped one.
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    // Runs on success and on failure, after the return value has been computed, so
                    // the channel is released before the result reaches the caller.
                    if (dbService != null)
                        dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// Passes only the key to the service. Declaring the channel variable outside the timer
        /// scope does not change when the channel is created or disposed.
        /// </summary>
        public long? Delete(long param)
        {
            IDBBookmarkAttributeService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkAttributeRepository function: Delete"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Delete(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// Follows the same steps as AddNew, using the service's Update call; the long? result
        /// passes through unchanged.
        /// </summary>
        public long? Update(LmBookmarkattribute param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkAttributeRepository function: Update"))
            {
                IDBBookmarkAttributeService dbService = null;

                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Update(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbService != null)
                        dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads by bookmark key through Query1DataSet, the only query in this class that passes no
        /// name string; the service's DataSet is returned as is.
        /// </summary>
        public DataSet GetAttributes(long bookmarkKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkAttributeRepository function: GetAttributes"))
            {
                IDBBookmarkAttributeService dbService = null;

                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Query1DataSet(bookmarkKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAttributes threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbService != null)
                        dbService.Dispose();
                }
            }
        }

        public DataSet GetBookmarkAuthor(long bookmarkKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkAttributeRepository function: GetBookmarkAuthor"))
            {
                IDBBookmarkAttributeService dbService = null;

                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Query2DataSet receives a name string equal to this method's name, followed
                    // by the key; what that name selects is left to the service.
                    return dbService.Query2DataSet("GetBookmarkAuthor", bookmarkKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetBookmarkAuthor threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbService != null)
                        dbService.Dispose();
                }
            }
        }

        public DataSet GetBookmarOwner(long bookmarkKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkAttributeRepository function: GetBookmarOwner"))
            {
                IDBBookmarkAttributeService dbService = null;

                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // As in GetBookmarkAuthor, the name string passed here is identical to this
                    // method's own name.
                    return dbService.Query2DataSet("GetBookmarOwner", bookmarkKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetBookmarOwner threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbService != null)
                        dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// Execute3Bool receives a name string, the key and the new status; its bool result is
        /// returned unchanged, and this method gives no meaning of its own to true or false.
        /// </summary>
        public bool UpdateBookmarkStatus(long bookmarkKey, long status)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkAttributeRepository function: UpdateBookmarkStatus"))
            {
                IDBBookmarkAttributeService dbService = null;

                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Execute3Bool("UpdateBookmarkStatus", bookmarkKey, status);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateBookmarkStatus threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbService != null)
                        dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// Has the same call shape as UpdateBookmarkStatus, with isMigrate as the second value; no
        /// range check is made here, so any long reaches the service.
        /// </summary>
        public bool UpdateMigrationStatus(long bookmarkKey, long isMigrate)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkAttributeRepository function: UpdateMigrationStatus"))
            {
                IDBBookmarkAttributeService dbService = null;

                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Execute3Bool("UpdateMigrationStatus", bookmarkKey, isMigrate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateMigrationStatus threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbService != null)
                        dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// Passes isReconciled through the same Execute3Bool call; it differs from the other two
        /// status methods only in its name string and timer label.
        /// </summary>
        public bool UpdateReconcileStatus(long bookmarkKey, long isReconciled)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkAttributeRepository function: UpdateReconcileStatus"))
            {
                IDBBookmarkAttributeService dbService = null;

                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Execute3Bool("UpdateReconcileStatus", bookmarkKey, isReconciled);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateReconcileStatus threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbService != null)
                        dbService.Dispose();
                }
            }
        }
    }
}
