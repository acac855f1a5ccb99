/*
 * Sends cover page records to a remote cover page service and reads them back filtered by a
 * deleted flag. Each of the four methods opens a timing scope. It then makes one call over a
 * channel built for that call from DBServiceFactory, logs and rethrows any exception, and disposes
 * the channel in finally.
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
    /// Through these type arguments, the base supplies DBServiceFactory typed to create
    /// IDBCoverPageService channels.
    /// </summary>
    public class DBCoverPageRepository : DBBaseRepository<IDBCoverPageServiceFactory, Contract.IDBCoverPageService>,
        IDBCoverPageRepository
    {
        /// <summary>
        /// Static logger named after DBCoverPageRepository, the declaring type of the static
        /// initializer that runs GetCurrentMethod.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region "repository methods"
        /// <summary>
        /// Hands the IpubCoverpage to the service unchecked and returns its nullable long as
        /// received.
        /// </summary>
        public long? AddNew(IpubCoverpage param)
        {
            // Null until CreateChannel succeeds, so the ?. in finally does nothing when channel
            // creation itself failed.
            Contract.IDBCoverPageService iDbCoverPageService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCoverPageRepository function: AddNew"))
            {
                try
                {
                    iDbCoverPageService = DBServiceFactory.CreateChannel();
                    // The service's value is captured before finally disposes the channel.
                    return iDbCoverPageService.AddNew(param);
                }
                catch (Exception e)
                {
                    if(Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", e);
                    // A bare throw gives the caller the original exception, stack trace intact,
                    // after it has been logged.
                    throw;
                }
                finally
                {
                    // Runs whether the call returned or threw; each call opens and closes its own
                    // channel.
                    iDbCoverPageService?.Dispose();
                }
            }
        }

        public long? Update(IpubCoverpage param)
        {
            Contract.IDBCoverPageService iDbCoverPageService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCoverPageRepository function: Update"))
            {
                try
                {
                    iDbCoverPageService = DBServiceFactory.CreateChannel();
                    return iDbCoverPageService.Update(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", e);
                    throw;
                }
                finally
                {
                    iDbCoverPageService?.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes by numeric key; the key is not range-checked here, so zero or negative values
        /// reach the service.
        /// </summary>
        public long? Delete(long param)
        {
            Contract.IDBCoverPageService iDbCoverPageService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCoverPageRepository function: Delete"))
            {
                try
                {
                    iDbCoverPageService = DBServiceFactory.CreateChannel();
                    return iDbCoverPageService.Delete(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", e);
                    throw;
                }
                finally
                {
                    iDbCoverPageService?.Dispose();
                }
            }
        }
        #endregion "repository methods"

        #region "Access LAYER methods"

        /// <summary>
        /// Forwards isDeleted as the int argument of the service's Query1DataSet; the repository
        /// applies no range check to it.
        /// </summary>
        public DataSet GetConverPageIncludeDmsRenditionByDeleted(int isDeleted)
        {
            Contract.IDBCoverPageService iDbCoverPageService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCoverPageRepository function: GetConverPageIncludeDmsRenditionByDeleted"))
            {
                try
                {
                    iDbCoverPageService = DBServiceFactory.CreateChannel();
                    return iDbCoverPageService.Query1DataSet(isDeleted);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetConverPageIncludeDmsRenditionByDeleted threw exception: ", e);
                    throw;
                }
                finally
                {
                    iDbCoverPageService?.Dispose();
                }
            }
        }
        #endregion
    }
}
