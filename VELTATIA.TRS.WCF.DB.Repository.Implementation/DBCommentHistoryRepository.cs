/*
 * Adds comment history records and reads history data as a DataSet, each through a short-lived
 * service channel from the inherited factory. Both working methods open a channel inside a timing
 * scope, forward their argument, log and rethrow any exception, and dispose the channel in a
 * finally block. Nothing is cached between calls.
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
    public class DBCommentHistoryRepository : DBBaseRepository<IDBCommentHistoryServiceFactory, IDBCommentHistoryService>,
        IDBCommentHistoryRepository
    {
        #region Fields

        /// <summary>
        ///     Logger
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Methods

        /// <summary>
        ///     Add a new comment history record.
        /// </summary>
        public long? AddNew(EctdCommenthistory param)
        {
            // Null until CreateChannel returns, so a failure in channel creation leaves nothing to
            // dispose in the finally block.
            IDBCommentHistoryService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCommentHistoryRepository)} function: {nameof(AddNew)}"))
            {
                try
                {
                    // The inherited factory is used here without a cast, so its CreateChannel
                    // already yields a value of this service contract.
                    dbService = DBServiceFactory.CreateChannel();
                    // The record is forwarded unchanged and the service's nullable long result is
                    // returned as is.
                    return dbService.AddNew(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbService?.Dispose();
                }
            }
        }

        public EctdCommenthistory Find(long param)
        {
            throw new NotImplementedException();
        }

        public long? Update(EctdCommenthistory param)
        {
            throw new NotImplementedException();
        }

        public long? Delete(long param)
        {
            throw new NotImplementedException();
        }

        public DataSet GetHistory(object param)
        {
            IDBCommentHistoryService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                $"Class: {nameof(DBCommentHistoryRepository)} function: {nameof(GetHistory)}"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // The query is reached through the IDBAccess view of the channel and the
                    // object argument is passed through untouched; a channel not implementing
                    // IDBAccess throws InvalidCastException, which is logged and rethrown.
                    return ((IDBAccess) dbService).Query1DataSet(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetHistory threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbService?.Dispose();
                }
            }
        }

        #endregion
    }
}
