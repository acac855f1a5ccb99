/*
 * Exposes volume records through a service channel: add, update, delete, find by key, read the
 * lock status of one volume, and list all volumes. Each method creates a fresh channel from the
 * inherited DBServiceFactory, makes a single call, and disposes the channel in a finally block.
 * Every call runs inside a database timer scope whose label names the class and the method. Errors
 * are logged at error level when enabled and rethrown with their original stack trace. Only the
 * static logger is held between calls.
 */
using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBVolumeRepository : DBBaseRepository<IDBVolumeServiceFactory, IDBVolumeService>, IDBVolumeRepository
    {
        /// <summary>
        /// Logger for this type, resolved once through reflection when the static field is
        /// initialised.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #region IDBVolumeRepository Members

        /// <summary>
        /// Adds a Volume
        /// </summary>
        /// <param name="param">Volume</param>
        /// <returns></returns>
        public long? AddNew(IpubVolume param)
        {
            // Kept null until creation succeeds, so the finally guard does not call Dispose on a
            // channel that was never obtained.
            IDBVolumeService channel = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBVolumeRepository function: "
                + MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.AddNew(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("AddNew threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (channel != null)
                    channel.Dispose();
                }
            }
        }

        public long? Delete(long param)
        {
            IDBVolumeService channel =null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBVolumeRepository function: "
                + MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();

                    // The result of the service delete is returned unchanged.
                    return channel.Delete(param);

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("Delete threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (channel != null)
                        channel.Dispose();
                }
            }
            
        }

        /// <summary>
        /// Returns whatever IpubVolume the service yields for the key; no null check happens here,
        /// so a key with no record gives the service's own result.
        /// </summary>
        public IpubVolume Find(long param)
        {
            IDBVolumeService channel = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBVolumeRepository function: "
                + MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Find(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("Find threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }

        /// <summary>
        /// The lock status comes back as a nullable int whose values are defined by the service;
        /// this method neither interprets nor converts it.
        /// </summary>
        public int? GetLockStatus(long volumeKey)
        {
            IDBVolumeService channel = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBVolumeRepository function: "
                + MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.GetLockStatus(volumeKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetLockStatus threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes no filter; the DataSet holds whatever the service returns for GetVolumes.
        /// </summary>
        public DataSet GetVolumes()
        {
            IDBVolumeService channel = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBVolumeRepository function: "
                + MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.GetVolumes();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetVolumes threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    // Disposal happens before the timer scope closes, so slow channel teardown
                    // shows up in the measured time.
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }

        /// <summary>
        /// Same pattern as AddNew; the nullable long result is passed through.
        /// </summary>
        public long? Update(IpubVolume param)
        {
            IDBVolumeService channel = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBVolumeRepository function: "
                + MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Update(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("Update threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }

        #endregion
    }
}
