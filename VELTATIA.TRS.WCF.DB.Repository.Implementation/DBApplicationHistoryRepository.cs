/*
 * Adds and reads EctdApplicationhistory records through IDBApplicationHistoryService. AddNew
 * repeats the inline pattern of the other repositories: a timer scope, one channel per call, error
 * logging with rethrow, and disposal in finally. Query1DataSet instead hands its own name and a
 * lambda to the inherited CallService, so its channel handling and logging are whatever that
 * helper does.
 */
#region

using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System.Reflection;

#endregion

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBApplicationHistoryRepository : DBBaseRepository<IDBApplicationHistoryServiceFactory, IDBApplicationHistoryService>, IDBApplicationHistoryRepository
    {
        #region FIELDS

        /// <summary>
        /// Built in a static initializer, so DeclaringType is this repository and entries are
        /// tagged with its name.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region METHODS

        public long? AddNew(EctdApplicationhistory param)
        {
            IDBApplicationHistoryService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationHistoryRepository function: AddNew"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();

                    return dbContext.AddNew(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// The application's history rows from the service's Query1DataSet; the audit trail reads
        /// them through IDBAccess.
        /// </summary>
        public new DataSet Query1DataSet(object param)
        {
            // The new modifier hides the inherited Query1DataSet, so a call through a reference
            // typed as the base class runs the base version, not this one.
            return CallService(nameof(Query1DataSet), service => service.Query1DataSet(param));
        }

        #endregion
    }
}
