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
    /// Same per-call pattern as the attribute mapping repository: open a channel, make one call,
    /// log and rethrow on failure, always release.
    /// </summary>
    public class DBAttrValueMappingRepository : DBBaseRepository<IDBAttrValueMappingServiceFactory, IDBAttrValueMappingService>, IDBAttrValueMappingRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(VelvovoAttrvaluemapping param)
        {
            IDBAttrValueMappingService dBServiceRepository = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAttrValueMappingRepository function: AddNew"))
            {
                try
                {
                    // This can yield null if channel creation failed; the call below then throws
                    // and is caught.
                    dBServiceRepository = DBServiceFactory.CreateChannel();

                    return dBServiceRepository.AddNew(param);
                }
                catch (Exception ex)
                {
                    // A bare throw keeps the original stack trace for the caller after logging.
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    // Skipped when no channel was obtained, and runs whether or not the call
                    // threw.
                    dBServiceRepository?.Dispose();
                }
            }
        }

        public long? Update(VelvovoAttrvaluemapping param)
        {
            IDBAttrValueMappingService dBServiceRepository = null;
            try
            {
                // Same channel handling as the other methods: a null channel surfaces as an
                // exception from the call below.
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
        public long? Delete(long param)
        {
            IDBAttrValueMappingService dBServiceRepository = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAttrValueMappingRepository function: Delete"))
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

        public DataSet GetAllAttributeValueMappings()
        {
            IDBAttrValueMappingService dBServiceRepository = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAttrValueMappingRepository function: GetAllAttributeValueMappings"))
            {
                try
                {
                    dBServiceRepository = DBServiceFactory.CreateChannel();

                    return dBServiceRepository.GetAllAttributeValueMappings();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllAttributeValueMappings threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dBServiceRepository?.Dispose();
                }
            }
        }

        public DataSet GetAllAttributeMappingsByMapkey(long mapKey)
        {
            IDBAttrValueMappingService dBServiceRepository = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAttrValueMappingRepository function: GetAllAttributeMappingsByMapkey"))
            {
                try
                {
                    dBServiceRepository = DBServiceFactory.CreateChannel();

                    // The map key is forwarded unchanged; the service decides what an unknown key
                    // returns.
                    return dBServiceRepository.Query1DataSet(mapKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllAttributeMappingsByMapkey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dBServiceRepository?.Dispose();
                }
            }
        }

        public DataSet GetAllAttributeValueMappingsByKeyAndValue(long valueKey, long mapKey, string velvovoValue, string dmsValue)
        {
            IDBAttrValueMappingService dBServiceRepository = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAttrValueMappingRepository function: GetAllAttributeValueMappingsByKeyAndValue"))
            {
                try
                {
                    dBServiceRepository = DBServiceFactory.CreateChannel();

                    // valueKey and mapKey are both longs, and velvovoValue and dmsValue are both
                    // strings, so a swapped pair compiles silently. Keep this order.
                    return dBServiceRepository.Query4DataSet(valueKey, mapKey, velvovoValue, dmsValue);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllAttributeValueMappingsByKeyAndValue threw exception: ", ex);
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
