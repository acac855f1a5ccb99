/*
 * Forwards submission activity calls to a remote database service, opening a fresh channel for
 * each call. The four working methods share one pattern: start a database timer, create a channel
 * from the inherited factory, cast it to ISubmissionActivityDBAccess and make one call. On any
 * exception they log it if error logging is on and rethrow it unchanged. In every case the channel
 * is disposed before the timer's using block ends. No channel is cached between calls, so the
 * methods hold no shared state other than the static logger.
 */
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using System;
using VELTATIA.TRS.WCF.DB.Interface;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// The generic arguments tie this repository to the submission activity factory interface and
    /// the service contract, so DBServiceFactory produces channels of that contract type.
    /// </summary>
    public class DBSubmissionActivityRepository : DBBaseRepository<IDBSubmissionActivityServiceFactory, VELTATIA.TRS.WCF.DB.Contract.IDBSubmissionActivityService>, IDBSubmissionActivityRepository
    {
        /// <summary>
        /// One logger is shared by all instances and is named after this class, taken via
        /// reflection.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region IDBSubmissionActivityRepository Members
        public string AddNewSubmissionActivity(SubmissionActivity param)
        {
            // Declared outside the try so the finally block can see it; it stays null if
            // CreateChannel throws.
            VELTATIA.TRS.WCF.DB.Contract.IDBSubmissionActivityService proxy = null;

            // The finally block sits inside this using, so the measured time includes channel
            // creation, the remote call, any error logging and the channel's disposal.
            using (LogTimerFactory.DatabaseRunTimer(
                Log, "Class: DBProfileRepository function: AddNewSubmissionActivity"))
            {
                try
                {
                    proxy = this.DBServiceFactory.CreateChannel();
                    // The explicit cast throws InvalidCastException if the channel does not
                    // implement ISubmissionActivityDBAccess; the catch below logs and rethrows
                    // that the same way as a service fault.
                    return ((ISubmissionActivityDBAccess)proxy).AddNewSubmissionActivity(param);
                }
                catch (Exception e)
                {
                    // The level check skips the Error call entirely when error logging is switched
                    // off.
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewSubmissionActivity threw exception: ", e);
                    // A bare throw keeps the original stack trace, so callers see the service or
                    // cast failure itself.
                    throw;
                }
                finally
                {
                    // The null check covers the case where CreateChannel failed before anything
                    // was assigned.
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }
        /// <summary>
        /// Returns the DataSet exactly as the service sends it; this method adds no filtering or
        /// shaping.
        /// </summary>
        public DataSet GetSubmissionActivity(long SubmissionKey)
        {
            VELTATIA.TRS.WCF.DB.Contract.IDBSubmissionActivityService proxy = null;

            using (LogTimerFactory.DatabaseRunTimer(
                Log, "Class: DBNotificationMessageRepository function: GetSubmissionActivity"))
            {
                try
                {
                    proxy = this.DBServiceFactory.CreateChannel();
                    return ((ISubmissionActivityDBAccess)proxy).GetSubmissionActivity(SubmissionKey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionActivity threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }
        /// <summary>
        /// The nullable long comes straight from the service, and this method does not interpret a
        /// null result.
        /// </summary>
        public long? UpdateSubmissionActivity(SubmissionActivity param)
        {
            VELTATIA.TRS.WCF.DB.Contract.IDBSubmissionActivityService proxy = null;

            using (LogTimerFactory.DatabaseRunTimer(
                Log, "Class: DBNotificationMessageRepository function: UpdateSubmissionActivity"))
            {
                try
                {
                    proxy = this.DBServiceFactory.CreateChannel();
                    return ((ISubmissionActivityDBAccess)proxy).UpdateSubmissionActivity(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateSubmissionActivity threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }
        /// <summary>
        /// Sends the whole SubmissionActivity object rather than just a key, and otherwise follows
        /// the same channel, logging and disposal steps as the update method.
        /// </summary>
        public long? DeleteSubmissionActivity(SubmissionActivity param)
        {
            VELTATIA.TRS.WCF.DB.Contract.IDBSubmissionActivityService proxy = null;

            using (LogTimerFactory.DatabaseRunTimer(
                Log, "Class: DBNotificationMessageRepository function: UpdateSubmissionActivity"))
            {
                try
                {
                    proxy = this.DBServiceFactory.CreateChannel();
                    return ((ISubmissionActivityDBAccess)proxy).DeleteSubmissionActivity(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateSubmissionActivity threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }
        #endregion

        #region IRepository<SubmissionActivity> Members

        public long? Delete(SubmissionActivity param)
        {
            throw new NotImplementedException();
        }

        public long? AddNew(SubmissionActivity param)
        {
            throw new NotImplementedException();
        }

        public SubmissionActivity Find(long param)
        {
            throw new NotImplementedException();
        }

        public DataSet GetSubmissionActivity(int submissionKey, string userName)
        {
            throw new NotImplementedException();
        }

        public long? Update(SubmissionActivity param)
        {
            throw new NotImplementedException();
        }

        public long? Delete(long param)
        {
            throw new NotImplementedException();
        }

        #endregion

    }

}
