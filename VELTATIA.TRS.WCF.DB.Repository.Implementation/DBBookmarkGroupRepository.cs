/*
 * Repository for bookmark groups that follows the same per-call steps as the attribute repository.
 * Each call opens a timing scope, creates a channel from the inherited DBServiceFactory, makes one
 * service call, logs and rethrows any exception, and disposes the channel in finally. It offers
 * two operations: inserting a group, and looking up a group key by submission tag.
 */
using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Logging;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBBookmarkGroupRepository : DBBaseRepository<IDBBookmarkGroupServiceFactory, IDBBookmarkGroupService>, IDBBookmarkGroupRepository
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns the service's long? result unchanged, so a null from the service reaches the
        /// caller as null.
        /// </summary>
        public long? AddNew(LmBookmarkgroup param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkGroupRepository function: AddNew"))
            {
                IDBBookmarkGroupService dbService = null;

                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.AddNew(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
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
        /// Looks up by string rather than by numeric key. submissionTag goes to Query2DataSet after
        /// the name string, and a null or empty tag is not checked here but sent as is.
        /// </summary>
        public DataSet GetBookmarkGroupKey(string submissionTag)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkGroupRepository function: GetBookmarkGroupKey"))
            {
                IDBBookmarkGroupService dbService = null;

                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Query2DataSet("GetBookmarkGroupKey", submissionTag);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetBookmarkGroupKey threw exception: ", ex);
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
