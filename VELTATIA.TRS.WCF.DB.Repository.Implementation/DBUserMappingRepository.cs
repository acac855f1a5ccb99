/*
 * Passes user mapping operations to a service channel: adding, updating and deleting a mapping,
 * and reading a user's mappings, optionally narrowed by a dms value or by a dms and volume pair.
 * Every supported method opens its own channel from the inherited DBServiceFactory, makes one
 * call, and disposes the channel in a finally block. Each call runs inside a timer scope named
 * after the class and method. Exceptions are logged when error logging is enabled and rethrown
 * unchanged. Find is the one member that is not supported, and it always throws.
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
    public class DBUserMappingRepository : DBBaseRepository<IDBUserMappingServiceFactory, IDBUserMappingService>, IDBUserMappingRepository
    {
        /// <summary>
        /// Static per-type logger shared by every call; it receives both the timing output and the
        /// error entries.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #region IDBUserMappingRepository Members

        /// <summary>
        /// Adds a user mapping
        /// </summary>
        /// <param name="param">User Mapping</param>
        /// <returns></returns>
        public long? AddNew(VelvovoUsermapping param)
        {
            // Stays null until CreateChannel returns; the finally check relies on this to skip
            // disposal when creation fails.
            IDBUserMappingService channel=null;

            // The timer scope encloses the whole try/finally, so the logged duration includes
            // disposing the channel.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserMappingRepository function: "
                + MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.AddNew(param);
                }
                catch (Exception ex)
                {
                    // The check keeps the exception from being handed to the logger when the error
                    // level is off; the exception is rethrown either way.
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
            IDBUserMappingService channel = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserMappingRepository function: "
                + MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    // The nullable long from the service is returned as it is; its meaning is set
                    // by the service, not here.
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
        /// Always throws NotSupportedException; reads of mappings go through the query methods
        /// below.
        /// </summary>
        public VelvovoUsermapping Find(long param)
        {
            throw new System.NotSupportedException();
        }

        public DataSet GetUserMappings(long userId)
        {
            IDBUserMappingService channel = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserMappingRepository function: "
                + MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    // The three read methods differ only in what they pass: userId here, userId
                    // and dms to Query2DataSet, and userId, dms and volume to Query3DataSet.
                    return channel.Query1DataSet(userId);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetUserMappings threw exception: ", ex);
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

        public DataSet GetUserMappingsOnSpecificDMS(long userId, string dms)
        {
            IDBUserMappingService channel = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserMappingRepository function: "
                + MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    // dms is passed exactly as given, including null or empty strings; no trimming
                    // or case handling happens here.
                    return channel.Query2DataSet(userId, dms);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetUserMappingsOnSpecificDMS threw exception: ", ex);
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

        public DataSet GetUserMappingsOnSpecificVolume(long userId, string dms, string volume)
        {
            IDBUserMappingService channel = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserMappingRepository function: "
                + MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    // Argument order matters: userId, then dms, then volume. Since both strings
                    // share a type, swapping them would still compile.
                    return channel.Query3DataSet(userId, dms, volume);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetUserMappingsOnSpecificVolume threw exception: ", ex);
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

        public long? Update(VelvovoUsermapping param)
        {
            IDBUserMappingService channel = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserMappingRepository function: "
                + MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    // Follows the AddNew pattern; the nullable long result comes straight from the
                    // service.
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
