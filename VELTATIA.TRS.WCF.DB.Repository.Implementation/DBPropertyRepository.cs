/*
 * Gives callers property data by forwarding each repository call to a service channel that is
 * opened for that one call only. Every implemented method follows the same sequence: open a timing
 * scope labelled with class and method, ask the inherited DBServiceFactory for a new channel, pass
 * the argument on unchanged, and return the service's answer as is. Failures are logged at error
 * level and rethrown, and the channel is disposed whether the call succeeds or fails.
 */
using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    using VELTATIA.TRS.Common.Data.Domain;
    using VELTATIA.TRS.Common.Logging.Timer;
    using log4net;

    public class DBPropertyRepository : DBBaseRepository<IDBPropertyServiceFactory, IDBPropertyService>,
        IDBPropertyRepository
    {
        /// <summary>
        /// Named after this class: inside the static initializer the current method is the static
        /// constructor, whose declaring type is this repository.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region IDBPropertyRepository Members

        /// <summary>
        /// Returns the service's DataSet for the key; propertykey is not checked here, so zero or
        /// negative keys reach the service unchanged.
        /// </summary>
        public DataSet OpenProperty(int propertykey)
        {
            // Starts as null outside the try so finally can see it; if CreateChannel throws, it
            // stays null and the ?. below skips disposal.
            IDBPropertyService channel = null;
            // The timing scope encloses try and finally, so it closes only after the channel has
            // been disposed, on success or failure.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPropertyRepository function: OpenProperty"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.OpenProperty(propertykey);
                }
                catch (Exception ex)
                {
                    // The IsErrorEnabled guard skips Log.Error when error logging is off; the bare
                    // throw keeps the original exception and stack trace for the caller.
                    if (Log.IsErrorEnabled) Log.Error("OpenProperty threw exception: ", ex);
                    throw;
                }
                finally
                {
                    // Runs after the return value has been taken, so the caller already holds the
                    // result when the channel is closed.
                    channel?.Dispose();
                }
            }
        }

        #endregion

        #region IRepository<VelvovoProperty> Members

        /// <summary>
        /// Returns whatever long? the service's AddNew yields, null included, without interpreting
        /// it.
        /// </summary>
        public long? AddNew(VelvovoProperty param)
        {
            IDBPropertyService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPropertyRepository function: AddNew"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.AddNew(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    channel?.Dispose();
                }
            }
        }

        public VelvovoProperty Find(long param)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Same per-call channel pattern as AddNew; the service's long? result is passed back
        /// untouched.
        /// </summary>
        public long? Update(VelvovoProperty param)
        {
            IDBPropertyService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPropertyRepository function: Update"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Update(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    throw;
                }
                finally
                {
                    channel?.Dispose();
                }
            }
        }

        public long? Delete(long param)
        {
            IDBPropertyService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPropertyRepository function: Delete"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Delete(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    throw;
                }
                finally
                {
                    channel?.Dispose();
                }
            }
        }

        #endregion
    }
}
