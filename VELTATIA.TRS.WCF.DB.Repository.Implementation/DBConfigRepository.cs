/*
 * Passes configuration records between callers and a remote config service: adding, updating,
 * deleting by key or by name, and reading them back as a DataSet or as one VelvovoConfig. Every
 * method has the same shape. It opens a database timer scope, creates a fresh channel from the
 * inherited DBServiceFactory, makes one service call, and disposes the channel in finally.
 * Failures are logged at error level and rethrown unchanged. Apart from the static logger, the
 * class keeps no state of its own.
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
    /// The generic arguments pick the factory interface behind the inherited DBServiceFactory and
    /// the contract type that its CreateChannel returns.
    /// </summary>
    public class DBConfigRepository : DBBaseRepository<IDBConfigServiceFactory, Contract.IDBConfigService>,
        IDBConfigRepository
    {
        /// <summary>
        /// Created once per type; GetCurrentMethod here runs inside the static initializer, whose
        /// declaring type is DBConfigRepository, so log entries carry this class's name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        public long? AddNew(VelvovoConfig param)
        {
            // Kept outside try and starting null so finally can reach it; if CreateChannel throws,
            // it stays null and the ?. skips Dispose.
            Contract.IDBConfigService iDbConfigService = null;
            // The timer scope wraps the whole try/finally and ends last, so channel creation, the
            // call and the channel's disposal all fall inside it.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBConfigRepository function: AddNew"))
            {
                try
                {
                    iDbConfigService = DBServiceFactory.CreateChannel();
                    // The result is taken before finally runs, so it is already in hand when the
                    // channel is disposed.
                    return iDbConfigService.AddNew(param);
                }
                catch (Exception e)
                {
                    // The IsErrorEnabled check skips the Error call when error logging is off.
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", e);
                    // A bare throw keeps the original exception and stack trace, so logging here
                    // does not hide the failure from the caller.
                    throw;
                }
                finally
                {
                    // Runs on success and on failure, so no channel outlives its call; the next
                    // call makes a new one.
                    iDbConfigService?.Dispose();
                }
            }
        }

        public long? Update(VelvovoConfig param)
        {
            Contract.IDBConfigService iDbConfigService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBConfigRepository function: Update"))
            {
                try
                {
                    iDbConfigService = DBServiceFactory.CreateChannel();
                    return iDbConfigService.Update(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", e);
                    throw;
                }
                finally
                {
                    iDbConfigService?.Dispose();
                }
            }
        }

        public long? Delete(long param)
        {
            Contract.IDBConfigService iDbConfigService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBConfigRepository function: Delete"))
            {
                try
                {
                    iDbConfigService = DBServiceFactory.CreateChannel();
                    return iDbConfigService.Delete(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", e);
                    throw;
                }
                finally
                {
                    iDbConfigService?.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads with no filter; whatever DataSet the service returns goes back to the caller as
        /// is.
        /// </summary>
        public DataSet GetAllConfigs()
        {
            Contract.IDBConfigService iDbConfigService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBConfigRepository function: GetAllConfigs"))
            {
                try
                {
                    iDbConfigService = DBServiceFactory.CreateChannel();
                    return iDbConfigService.GetAllConfigs();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllConfigs threw exception: ", e);
                    throw;
                }
                finally
                {
                    iDbConfigService?.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes by configName rather than by key; the string is forwarded without a null or
        /// empty check.
        /// </summary>
        public long? DeletebyName(String configName)
        {
            Contract.IDBConfigService iDbConfigService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBConfigRepository function: DeletebyName"))
            {
                try
                {
                    iDbConfigService = DBServiceFactory.CreateChannel();
                    return iDbConfigService.DeletebyName(configName);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeletebyName threw exception: ", e);
                    throw;
                }
                finally
                {
                    iDbConfigService?.Dispose();
                }
            }
        }

        public DataSet GetConfigs(string configName)
        {
            Contract.IDBConfigService iDbConfigService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBConfigRepository function: GetConfigs"))
            {
                try
                {
                    iDbConfigService = DBServiceFactory.CreateChannel();
                    // The repository name GetConfigs maps onto the service's Query1DataSet, with
                    // configName as its only argument.
                    return iDbConfigService.Query1DataSet(configName);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetConfigs threw exception: ", e);
                    throw;
                }
                finally
                {
                    iDbConfigService?.Dispose();
                }
            }
        }

        public VelvovoConfig GetConfig(string configSection, string configName)
        {
            Contract.IDBConfigService iDbConfigService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBConfigRepository function: GetConfig"))
            {
                try
                {
                    iDbConfigService = DBServiceFactory.CreateChannel();
                    // Section and name go to the service together, unchecked; whatever it returns,
                    // null included, reaches the caller.
                    return iDbConfigService.GetConfig(configSection, configName);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetConfig threw exception: ", e);
                    throw;
                }
                finally
                {
                    iDbConfigService?.Dispose();
                }
            }
        }
    }
}
