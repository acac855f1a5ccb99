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
    /// Every call opens its own channel from the inherited DBServiceFactory and disposes it before
    /// returning, so no channel is shared between calls or threads.
    /// </summary>
    public class DBCustomStatusRepository : DBBaseRepository<IDBCustomStatusServiceFactory, IDBCustomStatusService>, IDBCustomStatusRepository
    {
        /// <summary>
        /// Resolves to this class's type, so log entries are filed under DBCustomStatusRepository.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(VelvovoCustomstatus param)
        {
            // The timer wraps channel creation and disposal as well as the remote call, so logged
            // durations include connection overhead. The label is a literal and does not follow a
            // method rename.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCustomStatusRepository function: AddNew"))
            {
                // Declared outside the try so the finally block can see it. It stays null when
                // CreateChannel throws, and then nothing is disposed.
                IDBCustomStatusService dbCustomStatusService = null;
                try
                {
                    dbCustomStatusService = DBServiceFactory.CreateChannel();
                    // The finally block runs after this result is computed, so the channel is
                    // closed before the caller receives the value.
                    return dbCustomStatusService.AddNew(param);
                }
                catch (Exception e)
                {
                    // The log call is skipped when error logging is off, and the exception is
                    // rethrown either way.
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", e);
                    // Bare throw keeps the original stack trace for the caller.
                    throw;
                }
                finally
                {
                    // Runs on both success and failure. An exception from Dispose is not logged,
                    // since it is outside the catch.
                    if (dbCustomStatusService != null)
                        dbCustomStatusService.Dispose();
                }
            }
        }

        public VelvovoCustomstatus Find(long param)
        {
            throw new NotImplementedException();
        }

        public long? Update(VelvovoCustomstatus param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCustomStatusRepository function: Update"))
            {
                IDBCustomStatusService dbCustomStatusService = null;
                try
                {
                    dbCustomStatusService = DBServiceFactory.CreateChannel();
                    return dbCustomStatusService.Update(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbCustomStatusService != null)
                        dbCustomStatusService.Dispose();
                }
            }
        }

        public long? Delete(long param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCustomStatusRepository function: Delete"))
            {
                IDBCustomStatusService dbCustomStatusService = null;
                try
                {
                    dbCustomStatusService = DBServiceFactory.CreateChannel();
                    return dbCustomStatusService.Delete(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbCustomStatusService != null)
                        dbCustomStatusService.Dispose();
                }
            }
        }

        public DataSet GetCustomstatusByStatusType(string statustype)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCustomStatusRepository function: GetCustomstatusByStatusType"))
            {
                IDBCustomStatusService dbCustomStatusService = null;
                try
                {
                    dbCustomStatusService = DBServiceFactory.CreateChannel();
                    // The statustype string is passed unchanged, and the DataSet is returned
                    // exactly as received.
                    return dbCustomStatusService.Query1DataSet(statustype);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetCustomstatusByStatusType threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbCustomStatusService != null)
                        dbCustomStatusService.Dispose();
                }
            }
        }

        public VelvovoCustomstatus GetCustomStatus(string statusName, string statusType)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCustomStatusRepository function: GetCustomStatus"))
            {
                IDBCustomStatusService dbCustomStatusService = null;
                try
                {
                    dbCustomStatusService = DBServiceFactory.CreateChannel();
                    return dbCustomStatusService.GetCustomStatus(statusName,statusType);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetCustomStatus threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbCustomStatusService != null)
                        dbCustomStatusService.Dispose();
                }
            }
        }

        public bool IsCustomStatusExist(string statusName, string statusType)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCustomStatusRepository function: IsCustomStatusExist"))
            {
                IDBCustomStatusService dbCustomStatusService = null;
                try
                {
                    dbCustomStatusService = DBServiceFactory.CreateChannel();
                    // The service decides whether the status exists, and its answer is returned
                    // without any local check.
                    return dbCustomStatusService.Query2Bool(statusName,statusType);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("IsCustomStatusExist threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbCustomStatusService != null)
                        dbCustomStatusService.Dispose();
                }
            }
        }

        public bool IsCustomStatusUsed(long customStatusKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBCustomStatusRepository function: IsCustomStatusUsed"))
            {
                IDBCustomStatusService dbCustomStatusService = null;
                try
                {
                    dbCustomStatusService = DBServiceFactory.CreateChannel();
                    return dbCustomStatusService.IsCustomStatusUsed(customStatusKey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("IsCustomStatusUsed threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbCustomStatusService != null)
                        dbCustomStatusService.Dispose();
                }
            }
        }
    }
}
