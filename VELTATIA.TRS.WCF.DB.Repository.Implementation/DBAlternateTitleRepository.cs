/*
 * Sends alternate-title lookups by category to a database service and returns either a string or a
 * DataSet. Query and GetAlternateTitltebyCategory follow one pattern. Each opens a database-run
 * timer, creates a fresh channel from DBServiceFactory and makes a single service call. Any
 * exception is logged and rethrown, and the channel is disposed in finally. No channel is shared
 * between calls, so the methods need no call order.
 */
using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBAlternateTitleRepository : DBBaseRepository<IDBAlternateTitleServiceFactory, IDBAlternateTitleService>, IDBAlternateTitleRepository
    {
        /// <summary>
        /// Logger keyed to the declaring type and shared by every instance; it is passed to each
        /// timer and used for error reports.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        public string Query(string category)
        {
            // Starts as null so the finally block can tell whether CreateChannel succeeded; if
            // creation threw, there is no channel to dispose.
            IDBAlternateTitleService dbService = null;
            // The timer covers channel creation, the call and disposal, because the finally block
            // runs before this using block ends.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAlternateTitleRepository function: Query"))
            {
                try
                {

                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Query(category);

                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query threw exception: ", e);
                    // A bare throw rethrows the original exception with its stack trace, so
                    // callers still see the service failure after it is logged.
                    throw;
                }
                finally
                {
                    // Disposing through the IDisposable cast releases the channel on both the
                    // success path and the failure path.
                    if (dbService != null)
                        ((IDisposable)dbService).Dispose();
                }
                
            }
        }

        public DataSet GetAlternateTitltebyCategory(string category)
        {
            IDBAlternateTitleService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAlternateTitleRepository function: GetAlternateTitltebyCategory"))
            {
                try
                {

                    dbService = DBServiceFactory.CreateChannel();
                    // Same pattern as Query, but the service returns a DataSet for the category
                    // instead of a string.
                    return dbService.Query1DataSet(category);

                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAlternateTitltebyCategory threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbService != null)
                        ((IDisposable)dbService).Dispose();
                }

            }
        }

        public long? AddNew(EctdAlternatetitle param)
        {
            throw new NotImplementedException();
        }

        public EctdAlternatetitle Find(long param)
        {
            throw new NotImplementedException();
        }

        public long? Update(EctdAlternatetitle param)
        {
            throw new NotImplementedException();
        }

        public long? Delete(long param)
        {
            throw new NotImplementedException();
        }
    }
}
