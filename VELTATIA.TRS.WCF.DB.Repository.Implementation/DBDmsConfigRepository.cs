using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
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
    /// Uses the same per-call pattern: a fresh timed channel per call, failures logged and
    /// rethrown, and the channel disposed in finally.
    /// </summary>
    public class DBDmsConfigRepository : DBBaseRepository<IDBDmsConfigServiceFactory, IDBDmsConfigService>, IDBDmsConfigRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(LmDmsconfig param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBDmsConfigRepository function: AddNew"))
            {
                // Stays null if CreateChannel throws, so the finally block disposes only a channel
                // that was opened.
                IDBDmsConfigService dbDmsConfigInfoService = null;
                try
                {
                    dbDmsConfigInfoService = DBServiceFactory.CreateChannel();
                    return dbDmsConfigInfoService.AddNew(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbDmsConfigInfoService != null)
                        dbDmsConfigInfoService.Dispose();
                }
            }
        }

        public LmDmsconfig Find(long param)
        {
            throw new NotImplementedException();
        }

        public long? Update(LmDmsconfig param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBDmsConfigRepository function: Update"))
            {
                IDBDmsConfigService dbDmsConfigInfoService = null;
                try
                {
                    dbDmsConfigInfoService = DBServiceFactory.CreateChannel();
                    return dbDmsConfigInfoService.Update(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbDmsConfigInfoService != null)
                        dbDmsConfigInfoService.Dispose();
                }
            }
        }

        public long? Delete(long param)
        {
            throw new NotImplementedException();
        }
        public DataSet GetDmsConfigStatus(long dmsRenditionKey, string valueName)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBDmsConfigRepository function: GetDmsConfigStatus"))
            {
                IDBDmsConfigService dbDmsConfigInfoService = null;
                try
                {
                    dbDmsConfigInfoService = DBServiceFactory.CreateChannel();
                    // The first argument is a fixed string sent with the query and does not change
                    // if this method is renamed. The key comes before the name here.
                    return dbDmsConfigInfoService.Query3DataSet("GetDmsConfigStatus", dmsRenditionKey, valueName);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetDmsConfigStatus threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbDmsConfigInfoService != null)
                        dbDmsConfigInfoService.Dispose();
                }
            }
        }

        public DataSet GetDmsLockInfo(string valueName, LmDocumentLockType lockType)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBDmsConfigRepository function: GetDmsLockInfo"))
            {
                IDBDmsConfigService dbDmsConfigInfoService = null;
                try
                {
                    dbDmsConfigInfoService = DBServiceFactory.CreateChannel();
                    // The enum is sent as its integer value, so changing the numeric values of
                    // LmDocumentLockType members changes what the service receives. The name comes
                    // before the lock type here, unlike in GetDmsConfigStatus.
                    return dbDmsConfigInfoService.Query3DataSet("GetDmsLockInfo", valueName, (int)lockType);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetDmsLockInfo threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbDmsConfigInfoService != null)
                        dbDmsConfigInfoService.Dispose();
                }
            }
        }

        public bool IsExistDmsConfigInfo(long dmsRenditionKey, string valueName)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBDmsConfigRepository function: IsExistDmsConfigInfo"))
            {
                IDBDmsConfigService dbDmsConfigInfoService = null;
                try
                {
                    dbDmsConfigInfoService = DBServiceFactory.CreateChannel();
                    // Only the first table is examined, and any later tables are ignored. A null
                    // DataSet throws at the next line and is logged and rethrown like a service
                    // failure.
                    DataSet ds = dbDmsConfigInfoService.Query3DataSet("IsExistDmsConfigInfo", dmsRenditionKey, valueName);
                    // True only when at least one row came back. A DataSet with no tables, or
                    // whose first table has zero rows, gives false.
                    return ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("IsExistDmsConfigInfo threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbDmsConfigInfoService != null)
                        dbDmsConfigInfoService.Dispose();
                }
            }
        }
    }
}
