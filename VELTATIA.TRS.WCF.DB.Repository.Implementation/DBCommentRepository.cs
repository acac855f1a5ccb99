/*
 * Reads and writes comment records, each call delegated to a new service channel obtained from the
 * inherited factory and disposed before the method returns. All methods share one shape: a timing
 * scope labelled with class and method name, channel creation, a single forwarded call, error
 * logging with rethrow, and disposal in a finally block. Query methods return DataSet objects,
 * except the tracking report, which returns a DataTable, and the undelete operation, which returns
 * an int. Most calls go straight to the service contract; three reach it through the IDBAccess or
 * ICommentDBAccess interfaces via casts. No state lives between calls besides the static logger
 * and the inherited factory.
 */
#region

using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using Unity;

#endregion

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Closes the generic base repository over the comment factory and service contracts; unlike
    /// the cached checksum repository, the inherited factory is used here without a cast.
    /// </summary>
    public class DBCommentRepository : DBBaseRepository<IDBCommentServiceFactory, IDBCommentService>,
        IDBCommentRepository
    {
        #region Fields

        /// <summary>
        ///     Logger
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Methods

        /// <summary>
        ///     Addd a new comment record
        /// </summary>
        public long? AddNew(EctdComment param)
        {
            // Kept null until CreateChannel succeeds, so the finally block disposes only a channel
            // that was actually opened.
            IDBCommentService dbService = null;
            // The scope wraps channel creation, the call and disposal, so logged timings include
            // channel setup as well as the database work.
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCommentRepository)} function: {nameof(AddNew)}"))
            {
                try
                {
                    // Each call asks the factory for its own channel, and this method disposes it
                    // before returning, so no channel is reused across calls.
                    dbService = DBServiceFactory.CreateChannel();
                    // The record is forwarded unchanged and the service's nullable long result is
                    // returned as is.
                    return dbService.AddNew(param);
                }
                catch (Exception ex)
                {
                    // IsErrorEnabled avoids the log call when error logging is off; the bare throw
                    // keeps the original exception and stack trace for the caller.
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    // Runs before the timing scope ends, on both the success and the failure path,
                    // so disposal time is counted too.
                    dbService?.Dispose();
                }
            }
        }

        /// <summary>
        ///     Find a comment based on its primary key
        /// </summary>
        /// <param name="param">The comment's primary key</param>
        public EctdComment Find(long param)
        {
            IDBCommentService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCommentRepository)} function: {nameof(Find)}"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // The service result is returned without checks, so the caller sees exactly
                    // what the service reports for an unknown key.
                    return dbService.Find(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbService?.Dispose();
                }
            }
        }

        /// <summary>
        ///     This method will update the EctdComment  details
        /// </summary>
        public long? Update(EctdComment param)
        {
            IDBCommentService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCommentRepository)} function: {nameof(Update)}"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // The whole entity is sent to the service; this method adds no validation of
                    // its own.
                    return dbService.Update(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbService?.Dispose();
                }
            }
        }

        public long? Delete(long param)
        {
            IDBCommentService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCommentRepository)} function: {nameof(Delete)}"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Only the long key is sent, and the nullable long result comes straight from
                    // the service.
                    return dbService.Delete(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbService?.Dispose();
                }
            }
        }

        #endregion

        public DataSet GetCommentsByLeafNodeKey(long leafnodeKey)
        {
            IDBCommentService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCommentRepository)} function: {nameof(GetCommentsByLeafNodeKey)}"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Reaches Query1DataSet through the IDBAccess view of the channel rather than
                    // the comment contract; if the channel lacks that interface the cast throws
                    // InvalidCastException, which is logged and rethrown like other failures.
                    return ((IDBAccess) dbService).Query1DataSet(leafnodeKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetCommentsByLeafNodeKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbService?.Dispose();
                }
            }
        }

        /// <summary>
        ///     Retrives all the comments based on the parent Key and returns the DataSet.
        /// </summary>
        /// <param name="parentKey">It contains the primary key of the parent comment</param>
        /// <returns>
        ///     Returns the child comments for a parent comment.
        /// </returns>
        public DataSet GetCommentsByParent(long parentKey)
        {
            IDBCommentService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCommentRepository)} function: {nameof(GetCommentsByParent)}"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // The second argument to Query2DataSet is always passed as null; only the
                    // parent key comes from the caller.
                    return dbService.Query2DataSet(parentKey, null);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetCommentsByParent threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbService?.Dispose();
                }
            }
        }

        /// <summary>
        /// Its three arguments map in order onto Execute3DataSet; GetComments below adds a fourth
        /// flag and uses a query call instead.
        /// </summary>
        public DataSet GetCommentsWith3Params(long userKey, bool isUser, bool isCombined)
        {
            IDBCommentService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCommentRepository)} function: {nameof(GetCommentsWith3Params)}"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Execute3DataSet(userKey, isUser, isCombined);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetCommentsWith3Params threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbService?.Dispose();
                }
            }
        }

        /// <summary>
        /// All four arguments are forwarded in order to Query4DataSet, with isDeleted as the last
        /// one.
        /// </summary>
        public DataSet GetComments(long userKey, bool isUser, bool isCombined, bool isDeleted)
        {
            IDBCommentService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCommentRepository)} function: {nameof(GetComments)}"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Query4DataSet(userKey, isUser, isCombined, isDeleted);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetComments threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbService?.Dispose();
                }
            }
        }

        /// <summary>
        /// Shares the first three arguments with GetCommentsWith3Params and appends the application
        /// key as the fourth argument to Execute4DataSet.
        /// </summary>
        public DataSet GetCommentsForApplication(long userKey, bool isUser, bool isCombined, long applicationKey)
        {
            IDBCommentService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCommentRepository)} function: {nameof(GetCommentsForApplication)}"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Execute4DataSet(userKey, isUser, isCombined, applicationKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetCommentsForApplication threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbService?.Dispose();
                }
            }
        }

        public DataSet GetCommentsForSubmission(long userKey, bool isUser, bool isCombined, long submissionKey)
        {
            IDBCommentService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCommentRepository)} function: {nameof(GetCommentsForSubmission)}"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // The fifth argument is fixed at true, so callers cannot change it; the
                    // submission key precedes it as the fourth.
                    return dbService.Query5DataSet(userKey, isUser, isCombined, submissionKey
                        , true);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetCommentsForSubmission threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbService?.Dispose();
                }
            }
        }

        public DataSet GetAllCommentsbyApplication(long applicationId)
        {
            IDBCommentService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCommentRepository)} function: {nameof(GetAllCommentsbyApplication)}"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Forwards the single application id to Execute1DataSet and returns its
                    // DataSet unchanged.
                    return dbService.Execute1DataSet(applicationId);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllCommentsbyApplication threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbService?.Dispose();
                }
            }
        }

        public DataSet GetAllCommentsIncludePrimarybyApplication(long applicationId)
        {
            IDBCommentService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCommentRepository)} function: {nameof(GetAllCommentsIncludePrimarybyApplication)}"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // This operation is taken from ICommentDBAccess, so the channel must implement
                    // that interface too; a failed cast is logged and rethrown like a database
                    // error.
                    return ((ICommentDBAccess) dbService).GetAllCommentsIncludePrimarybyApplication(
                        applicationId);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllCommentsIncludePrimarybyApplication threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbService?.Dispose();
                }
            }
        }

        public DataSet GetCommentsbyParentTemplate(long applicationId, string parentTemplateNodeId)
        {
            IDBCommentService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCommentRepository)} function: {nameof(GetCommentsbyParentTemplate)}"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Application id and parent template node id pass in that order to
                    // Execute2DataSet; the string is forwarded without checks for null or empty.
                    return dbService.Execute2DataSet(applicationId, parentTemplateNodeId);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetCommentsbyParentTemplate threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbService?.Dispose();
                }
            }
        }

        public DataSet GetCommentsbyTemplate(long applicationId, string templateNodeId)
        {
            IDBCommentService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCommentRepository)} function: {nameof(GetCommentsbyTemplate)}"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Like GetAllCommentsIncludePrimarybyApplication, it casts the channel to
                    // ICommentDBAccess, passing the application id and template node id in order.
                    return ((ICommentDBAccess) dbService).GetCommentsbyTemplate(applicationId, templateNodeId);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetCommentsbyTemplate threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbService?.Dispose();
                }
            }
        }

        /// <summary>
        /// The only method here returning a DataTable rather than a DataSet; its five filter
        /// arguments go to Query5DataTable in the order declared, with no checks on the strings.
        /// </summary>
        public DataTable GetCommentsTrackingReport(string application, string sequence, long commentTypeKey,
            long commentStatusKey, string userName)
        {
            IDBCommentService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCommentRepository)} function: {nameof(GetCommentsTrackingReport)}"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Query5DataTable(application, sequence, commentTypeKey,
                        commentStatusKey, userName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetCommentsTrackingReport threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbService?.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends only the comment key; like the other methods it opens and disposes its own
        /// channel.
        /// </summary>
        public int UnDeleteComment(long commentKey)
        {
            IDBCommentService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCommentRepository)} function: {nameof(UnDeleteComment)}"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // The int from Execute1Int32 is returned unchanged; this method gives it no
                    // meaning of its own.
                    return dbService.Execute1Int32(commentKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("UnDeleteComment threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbService?.Dispose();
                }
            }
        }
    }
}
