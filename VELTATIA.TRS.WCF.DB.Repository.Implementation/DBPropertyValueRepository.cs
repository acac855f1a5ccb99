/*
 * Gives callers property value data through a service channel created for each call and disposed
 * before the method returns. Each implemented method opens a timing scope labelled with its name,
 * gets a channel from the inherited DBServiceFactory, forwards its arguments, and returns the
 * service's result unchanged. Exceptions are logged at error level only when that level is
 * enabled, then rethrown as the same exception. UpdatePublicationStatus maps onto a differently
 * named service operation, while the other methods call service operations of the same name.
 */
using System;
using System.Data;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using log4net;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    using VELTATIA.TRS.Common.Data.Domain;

    public class DBPropertyValueRepository : DBBaseRepository<IDBPropertyValueServiceFactory, IDBPropertyValueService>,
        IDBPropertyValueRepository
    {
        /// <summary>
        /// The logger is named after this class, since the declaring type of the static initializer
        /// is the repository itself.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region IDBPropertyValueRepository Members

        /// <summary>
        /// Returns the DataSet that the service's OpenPropertyValue produces for the key; no range
        /// check is made here.
        /// </summary>
        public DataSet OpenPropertyValue(int propertykey)
        {
            // Null until CreateChannel succeeds, so the ?. in finally skips disposal when channel
            // creation itself fails.
            IDBPropertyValueService channel = null;
            // The timing scope closes after the finally block, so the channel's disposal falls
            // inside the timed span.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPropertyValueRepository function: OpenPropertyValue"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.OpenPropertyValue(propertykey);
                }
                catch (Exception ex)
                {
                    // A bare throw rethrows the caught exception with its stack trace intact, so
                    // callers see the service failure rather than a wrapper.
                    if (Log.IsErrorEnabled) Log.Error("OpenPropertyValue threw exception: ", ex);
                    throw;
                }
                finally
                {
                    channel?.Dispose();
                }
            }
        }

        /// <summary>
        /// Passes oldName and newName, in that order, to Execute2Int64 and returns its long; unlike
        /// AddNew, Update and Delete, the result here is not nullable. Searching for this method's
        /// name will not find the service call, because the service operation has another name.
        /// </summary>
        public long UpdatePublicationStatus(string oldName, string newName)
        {
            IDBPropertyValueService channel = null;
            // The label is split over two lines but is one string, so the timer sees the same text
            // format as the other methods.
            using (LogTimerFactory.DatabaseRunTimer(Log,
                "Class: DBPropertyValueRepository function: UpdatePublicationStatus"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Execute2Int64(oldName, newName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdatePublicationStatus threw exception: ", ex);
                    throw;
                }
                finally
                {
                    // Runs after Execute2Int64's result has been read, so the returned number is
                    // already fixed when the channel closes.
                    channel?.Dispose();
                }
            }
        }

        #endregion

        #region IRepository<VelvovoPropertyValue> Members

        /// <summary>
        /// Forwards the VelvovoPropertyValue as given and returns the service's long?, null
        /// included, with no checks on param.
        /// </summary>
        public long? AddNew(VelvovoPropertyValue param)
        {
            IDBPropertyValueService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPropertyValueRepository function: AddNew"))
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

        public VelvovoPropertyValue Find(long param)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Same per-call channel sequence as AddNew; a failure in CreateChannel or in the service
        /// call is logged and rethrown.
        /// </summary>
        public long? Update(VelvovoPropertyValue param)
        {
            IDBPropertyValueService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPropertyValueRepository function: Update"))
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

        /// <summary>
        /// Sends the key straight to the service's Delete and returns its long? unchanged.
        /// </summary>
        public long? Delete(long param)
        {
            IDBPropertyValueService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPropertyValueRepository function: Delete"))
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
