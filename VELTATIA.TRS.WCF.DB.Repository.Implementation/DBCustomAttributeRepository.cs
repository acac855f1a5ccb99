/*
 * Reads custom attributes for a submission and adds, updates or deletes single EctdCustomattribute
 * records through a remote service. Each method builds a channel from the inherited
 * DBServiceFactory and makes one call inside a timing scope. It logs and rethrows failures and
 * disposes the channel in finally, so no channel is shared between calls.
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
    /// The type arguments fix which factory interface backs DBServiceFactory and which contract
    /// type its channels implement.
    /// </summary>
    public class DBCustomAttributeRepository: DBBaseRepository<IDBCustomAttributeServiceFactory, Contract.IDBCustomAttributeService>, IDBCustomAttributeRepository
    {
        /// <summary>
        /// Resolved once through reflection on the static initializer, which yields this class as
        /// the logger name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        #region "repository methods"
        /// <summary>
        /// submissionKey goes to the service's Query1DataSet as its only argument; the DataSet it
        /// returns is passed back as is.
        /// </summary>
        public DataSet GetCustomAttributeBySubmission(long submissionKey)
        {
            // Starts null so that a failure inside CreateChannel leaves nothing for finally to
            // dispose.
            Contract.IDBCustomAttributeService iDbCustomAttributeService = null;
            // The timer scope is disposed after finally, so the channel's cleanup is part of what
            // it spans.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCustomAttributeRepository function: GetCustomAttributeBySubmission"))
            {
                try
                {
                    iDbCustomAttributeService = DBServiceFactory.CreateChannel();
                    return iDbCustomAttributeService.Query1DataSet(submissionKey);
                }
                catch (Exception e)
                {
                    // When error logging is off, nothing is written, but the exception is still
                    // rethrown below.
                    if (Log.IsErrorEnabled) Log.Error("GetCustomAttributeBySubmission threw exception: ", e);
                    // A bare throw keeps the original stack trace for the caller.
                    throw;
                }
                finally
                {
                    // Runs after the return value or the exception is set, so the channel never
                    // outlives the call.
                    iDbCustomAttributeService?.Dispose();
                }
            }
        }
        /// <summary>
        /// Sends the new EctdCustomattribute without checking it and returns the service's nullable
        /// long untouched.
        /// </summary>
        public long? AddNew(EctdCustomattribute param)
        {
            Contract.IDBCustomAttributeService iDbCustomAttributeService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCustomAttributeRepository function: AddNew"))
            {
                try
                {
                    iDbCustomAttributeService = DBServiceFactory.CreateChannel();
                    return iDbCustomAttributeService.AddNew(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", e);
                    throw;
                }
                finally
                {
                    iDbCustomAttributeService?.Dispose();
                }
            }
        }

        public long? Update(EctdCustomattribute param)
        {
            Contract.IDBCustomAttributeService iDbCustomAttributeService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCustomAttributeRepository function: Update"))
            {
                try
                {
                    iDbCustomAttributeService = DBServiceFactory.CreateChannel();
                    return iDbCustomAttributeService.Update(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", e);
                    throw;
                }
                finally
                {
                    iDbCustomAttributeService?.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes by key; zero or negative keys are not rejected here and go straight to the
        /// service.
        /// </summary>
        public long? Delete(long param)
        {
            Contract.IDBCustomAttributeService iDbCustomAttributeService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCustomAttributeRepository function: Delete"))
            {
                try
                {
                    iDbCustomAttributeService = DBServiceFactory.CreateChannel();
                    return iDbCustomAttributeService.Delete(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", e);
                    throw;
                }
                finally
                {
                    iDbCustomAttributeService?.Dispose();
                }
            }
        }
        #endregion
    }
}
