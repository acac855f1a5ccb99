/*
 * Exposes cached checksum records through a repository that hands each database operation to a
 * service channel made by the inherited factory. Each method that reaches the database runs the
 * same sequence: start a timing scope, open a fresh channel, forward the argument, dispose the
 * channel, and close the timer. No channel or result is kept between calls, so the only shared
 * state is the static logger and the inherited factory. Errors are logged at error level and
 * rethrown unchanged, leaving recovery to the caller.
 */
#region

using System;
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
    /// Takes its factory and channel contracts from the two generic arguments of the base
    /// repository, and the methods that reach the database draw their channels from the inherited
    /// DBServiceFactory.
    /// </summary>
    public class DBCachedChecksumRepository : DBBaseRepository<IDBCachedChecksumServiceFactory, IDBCachedChecksumService>,
        IDBCachedChecksumRepository
    {
        #region Fields

        /// <summary>
        ///     Logger
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Methods

        /// <summary>
        ///     This method will add the cached checksum details
        /// </summary>
        public long? AddNew(VelvovoCachedchecksum param)
        {
            // Declared before the timer and try so the finally block can see it; it stays null if
            // CreateChannel throws, and the null-conditional Dispose then skips disposal.
            IDBCachedChecksumService dbAccess = null;
            // The timing scope encloses the whole try/finally, so the measured time includes
            // channel creation and disposal; the label names class and method so log entries can
            // be told apart.
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCachedChecksumRepository)} function: {nameof(AddNew)}"))
            {
                try
                {
                    // The factory is cast to the typed channel factory interface before use; if
                    // the object does not implement it, the InvalidCastException lands in the
                    // catch below and is logged like any database error.
                    dbAccess = ((IDBServiceFactory<IDBCachedChecksumService>) DBServiceFactory).CreateChannel();
                    // The add goes through the generic repository interface on the channel, and
                    // the nullable long it returns is passed back as is.
                    return ((IRepository<VelvovoCachedchecksum>) dbAccess).AddNew(param);
                }
                catch (Exception ex)
                {
                    // The IsErrorEnabled check skips the log call when error logging is off; the
                    // bare throw rethrows the same exception with its original stack trace.
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    // Runs after the return value is computed or the exception is logged, and
                    // before the timer scope closes, so a channel opened here is released on both
                    // paths.
                    dbAccess?.Dispose();
                }
            }
        }

        public VelvovoCachedchecksum Find(long param)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Same open, forward and dispose sequence as AddNew, routed to the repository interface's
        /// Update.
        /// </summary>
        public long? Update(VelvovoCachedchecksum param)
        {
            IDBCachedChecksumService dbAccess = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCachedChecksumRepository)} function: {nameof(Update)}"))
            {
                try
                {
                    dbAccess = ((IDBServiceFactory<IDBCachedChecksumService>) DBServiceFactory).CreateChannel();
                    return ((IRepository<VelvovoCachedchecksum>) dbAccess).Update(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbAccess?.Dispose();
                }
            }
        }

        /// <summary>
        /// Same sequence again; the long argument goes unchanged to the repository interface's
        /// Delete.
        /// </summary>
        public long? Delete(long param)
        {
            IDBCachedChecksumService dbAccess = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCachedChecksumRepository)} function: {nameof(Delete)}"))
            {
                try
                {
                    dbAccess = ((IDBServiceFactory<IDBCachedChecksumService>) DBServiceFactory).CreateChannel();
                    return ((IRepository<VelvovoCachedchecksum>) dbAccess).Delete(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbAccess?.Dispose();
                }
            }
        }

        /// <summary>
        /// Unlike the other methods, this lookup is called straight on the service contract with no
        /// second cast, since it is a member of the channel type itself.
        /// </summary>
        public VelvovoCachedchecksum GetCachedChecksumByRenditionKey(long dmsrenditionkey)
        {
            IDBCachedChecksumService dbAccess = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCachedChecksumRepository)} function: {nameof(GetCachedChecksumByRenditionKey)}"))
            {
                try
                {
                    dbAccess = ((IDBServiceFactory<IDBCachedChecksumService>) DBServiceFactory).CreateChannel();
                    return dbAccess.GetCachedChecksumByRenditionKey(dmsrenditionkey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetCachedChecksumByRenditionKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbAccess?.Dispose();
                }
            }
        }

        #endregion
    }
}
