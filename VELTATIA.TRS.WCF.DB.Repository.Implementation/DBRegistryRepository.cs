/*
 * Forwards registry writes and a full registry read to a registry service channel. Each method
 * wraps one service call in a timer scope, takes a new channel from the inherited
 * DBServiceFactory, logs and rethrows any exception, and disposes the channel in finally. The
 * class keeps no state besides its static logger, so each call stands alone.
 */
using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;


namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBRegistryRepository : DBBaseRepository<IDBRegistryServiceFactory, IDBRegistryService>, IDBRegistryRepository
    {
        /// <summary>
        /// Static logger for all methods, named by the declaring type obtained through reflection.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public long? AddNew(VelvovoRegistry param)
        {
            // Null until CreateChannel succeeds. The null-conditional dispose in finally relies on
            // this when channel creation throws.
            IDBRegistryService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBRegistryRepository function: " + "AddNew"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.AddNew(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", e);
                    // The bare throw keeps the original exception and stack trace for the caller
                    // after the exception has been logged.
                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        public long? Update(VelvovoRegistry param)
        {
            IDBRegistryService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBRegistryRepository function: " + "Update"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Update(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", e);
                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        public long? Delete(long param)
        {
            IDBRegistryService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBRegistryRepository function: " + "Delete"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // Delete takes only the key, whereas AddNew and Update take a whole
                    // VelvovoRegistry object. All three return the service's nullable long as is.
                    return client.Delete(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", e);
                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        public DataSet OpenRegistry()
        {
            IDBRegistryService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBRegistryRepository function: " + "OpenRegistry"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // Takes no arguments and returns the service's DataSet unchanged. The channel
                    // is disposed only after this return value has been obtained.
                    return client.OpenRegistry();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("OpenRegistry threw exception: ", e);
                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }
    }
}
