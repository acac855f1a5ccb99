using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System;
using System.Data;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Each public method opens its own channel, makes one service call and releases the channel
    /// before returning. No channel is kept in a field, so calls never share one.
    /// </summary>
    public class DBAttrMappingRepository : DBBaseRepository<IDBAttrMappingServiceFactory, IDBAttrMappingService>, IDBAttrMappingRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(VelvovoAttrmapping param)
        {
            // Declared outside the try so the finally block can reach it. It stays null if no
            // channel was obtained.
            IDBAttrMappingService dBServiceRepository = null;
            // The timer wraps the whole try/finally, so the recorded time includes opening and
            // releasing the channel. The label identifies this method in the timing output.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAttrMappingRepository function: AddNew"))
            {
                try
                {
                    // DBBaseFactory.CreateChannel logs and returns null instead of throwing when
                    // creation fails. The service call below then throws, and that exception is
                    // handled like any service failure.
                    dBServiceRepository = DBServiceFactory.CreateChannel();

                    return dBServiceRepository.AddNew(param);
                }
                catch (Exception ex)
                {
                    // Logged here, then rethrown with a bare throw so the caller gets the original
                    // exception and stack trace.
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    // Null-conditional because no channel exists when creation failed. This runs
                    // on success and on failure.
                    dBServiceRepository?.Dispose();
                }
            }
        }

        public long? Update(VelvovoAttrmapping param)
        {
            IDBAttrMappingService dBServiceRepository = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAttrMappingRepository function: Update"))
            {
                try
                {
                    dBServiceRepository = DBServiceFactory.CreateChannel();

                    return dBServiceRepository.Update(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dBServiceRepository?.Dispose();
                }
            }
        }

        public long? Delete(long param)
        {
            IDBAttrMappingService dBServiceRepository = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAttrMappingRepository function: Delete"))
            {
                try
                {
                    dBServiceRepository = DBServiceFactory.CreateChannel();

                    return dBServiceRepository.Delete(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dBServiceRepository?.Dispose();
                }
            }
        }

        public DataSet GetAllAttributeMappings()
        {
            IDBAttrMappingService dBServiceRepository = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAttrMappingRepository function: GetAllAttributeMappings"))
            {
                try
                {
                    dBServiceRepository = DBServiceFactory.CreateChannel();

                    // The DataSet from the service is returned as is; nothing is filtered or
                    // reshaped here.
                    return dBServiceRepository.GetAllAttributeMappings();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllAttributeMappings threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dBServiceRepository?.Dispose();
                }
            }
        }

        public DataSet GetAttributeMappingsByVolume(string volume)
        {
            IDBAttrMappingService dBServiceRepository = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAttrMappingRepository function: GetAttributeMappingsByVolume"))
            {
                try
                {
                    dBServiceRepository = DBServiceFactory.CreateChannel();

                    // The volume is passed through unchanged; null or empty values are left to the
                    // service.
                    return dBServiceRepository.Query1DataSet(volume);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAttributeMappingsByVolume threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dBServiceRepository?.Dispose();
                }
            }
        }

        public DataSet GetAttributeMappingsByAtrributeAndType(string velvovoAttr, string dmsAttr, long attrType)
        {
            IDBAttrMappingService dBServiceRepository = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAttrMappingRepository function: GetAttributeMappingsByAtrributeAndType"))
            {
                try
                {
                    dBServiceRepository = DBServiceFactory.CreateChannel();

                    // velvovoAttr and dmsAttr are both strings, so swapping them still compiles. Keep
                    // the order the service signature expects.
                    return dBServiceRepository.Query3DataSet(velvovoAttr, dmsAttr, attrType);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAttributeMappingsByAtrributeAndType threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dBServiceRepository?.Dispose();
                }
            }
        }

        public DataSet GetAttributeMappings(string velvovoAttr, string dmsAttr, long attrType, long mapType)
        {
            IDBAttrMappingService dBServiceRepository = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAttrMappingRepository function: GetAttributeMappings"))
            {
                try
                {
                    dBServiceRepository = DBServiceFactory.CreateChannel();

                    // The same ordering rule applies: two strings followed by two longs, attrType
                    // before mapType.
                    return dBServiceRepository.Query4DataSet(velvovoAttr, dmsAttr, attrType, mapType);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAttributeMappings threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dBServiceRepository?.Dispose();
                }
            }
        }
    }
}
