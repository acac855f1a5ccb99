/*
 * Forwards each rendition data operation (add, find, update, delete, status change and several
 * DataSet lookups) to a remote database service contract. Every method opens a fresh channel from
 * the inherited factory, passes its arguments unchanged to one service operation and returns that
 * result as-is. Each call runs inside a database run timer. Failures are logged at error level and
 * rethrown without wrapping, and the channel is disposed in a finally block on both paths. The
 * channel lives only inside one method call, so calls do not depend on each other's order.
 */
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Data;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// DBServiceFactory, which every method here uses, is not declared in this class; it comes from
    /// the generic base, whose type arguments tie it to the rendition factory and service contract.
    /// </summary>
    public class DBDmsRenditionRepository : DBBaseRepository<IDBDmsRenditionServiceFactory, VELTATIA.TRS.WCF.DB.Contract.IDBDmsRenditionService>, IDBDmsRenditionRepository
    {
        /// <summary>
        /// One static logger for the class, named after DBDmsRenditionRepository through the
        /// declaring type of the initializer and shared by all instances. Both the timers and the
        /// error logs use it.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns whatever long? the service's AddNew yields. This layer adds no check on param,
        /// so a null entity reaches the service as it is.
        /// </summary>
        public long? AddNew(VelvovoDmsrendition param)
        {
            // Declared outside try so that finally can reach it. It stays null if CreateChannel
            // throws, and the null-conditional Dispose then skips it.
            VELTATIA.TRS.WCF.DB.Contract.IDBDmsRenditionService dbSvc = null;

            // The timer is disposed after the finally block, so its span covers channel creation,
            // the remote call and channel disposal.
            using (var t = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBDmsRenditionRepository function: AddNew"))
            {
                try
                {
                    // A new channel is made for each call; none is kept or reused across methods.
                    dbSvc = DBServiceFactory.CreateChannel();
                    return dbSvc.AddNew(param);
                }
                catch (Exception x)
                {
                    // Checking IsErrorEnabled skips building the log entry when error logging is
                    // off; the exception propagates either way.
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", x);
                    // A bare throw keeps the original stack trace, so callers see the service or
                    // channel exception itself, not a wrapper.
                    throw;
                }
                finally
                {
                    // Runs on success and on failure; on success the return value is already
                    // computed before the channel is disposed.
                    dbSvc?.Dispose();
                }
            }
        }

        /// <summary>
        /// Same create, call and dispose pattern as AddNew. Whatever entity the service returns,
        /// null included, is passed back unchanged.
        /// </summary>
        public VelvovoDmsrendition Find(long param)
        {
            VELTATIA.TRS.WCF.DB.Contract.IDBDmsRenditionService dbSvc = null;

            using (var t = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBDmsRenditionRepository function: Find"))
            {
                try
                {
                    dbSvc = DBServiceFactory.CreateChannel();
                    return dbSvc.Find(param);
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", x);
                    throw;
                }
                finally
                {
                    dbSvc?.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends the whole entity, unlike UpdateStatusByDmsRenditionKey, and returns the service's
        /// long? untouched.
        /// </summary>
        public long? Update(VelvovoDmsrendition param)
        {
            VELTATIA.TRS.WCF.DB.Contract.IDBDmsRenditionService dbSvc = null;

            using (var t = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBDmsRenditionRepository function: Update"))
            {
                try
                {
                    dbSvc = DBServiceFactory.CreateChannel();
                    return dbSvc.Update(param);
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", x);
                    throw;
                }
                finally
                {
                    dbSvc?.Dispose();
                }
            }
        }

        /// <summary>
        /// Only the key crosses to the service; this layer does not check whether the key exists
        /// before asking for the delete.
        /// </summary>
        public long? Delete(long param)
        {
            VELTATIA.TRS.WCF.DB.Contract.IDBDmsRenditionService dbSvc = null;

            using (var t = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBDmsRenditionRepository function: Delete"))
            {
                try
                {
                    dbSvc = DBServiceFactory.CreateChannel();
                    return dbSvc.Delete(param);
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", x);
                    throw;
                }
                finally
                {
                    dbSvc?.Dispose();
                }
            }
        }

        /// <summary>
        /// The key is forwarded as the only argument. The DataSet comes back from the service
        /// untouched, so its table and column layout are decided there.
        /// </summary>
        public DataSet GetAllDmsRenditionByDmsVersionkey(long dmsverionkey)
        {
            VELTATIA.TRS.WCF.DB.Contract.IDBDmsRenditionService dbSvc = null;

            using (var t = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBDmsRenditionRepository function: GetAllDmsRenditionByDmsVersionkey"))
            {
                try
                {
                    dbSvc = DBServiceFactory.CreateChannel();
                    return dbSvc.GetAllDmsRenditionByDmsVersionkey(dmsverionkey);
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllDmsRenditionByDmsVersionkey threw exception: ", x);
                    throw;
                }
                finally
                {
                    dbSvc?.Dispose();
                }
            }
        }

        /// <summary>
        /// Both the version key and contentType are passed straight through; this method applies no
        /// matching or normalising of its own to contentType.
        /// </summary>
        public VelvovoDmsrendition GetDmsRenditionByVersionWithContentType(long dmsVersionKey, string contentType)
        {
            VELTATIA.TRS.WCF.DB.Contract.IDBDmsRenditionService dbSvc = null;

            using (var t = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBDmsRenditionRepository function: GetDmsRenditionByVersionWithContentType"))
            {
                try
                {
                    dbSvc = DBServiceFactory.CreateChannel();
                    return dbSvc.GetDmsRenditionByVersionWithContentType(dmsVersionKey, contentType);
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetDmsRenditionByVersionWithContentType threw exception: ", x);
                    throw;
                }
                finally
                {
                    dbSvc?.Dispose();
                }
            }
        }

        /// <summary>
        /// The service operation called here has a different name, Query1DataSet. The timer label
        /// and error message still use GetAllRenditionsbyApplication, so logs show the repository
        /// method name.
        /// </summary>
        public DataSet GetAllRenditionsbyApplication(long applicationId)
        {
            VELTATIA.TRS.WCF.DB.Contract.IDBDmsRenditionService dbSvc = null;

            using (var t = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBDmsRenditionRepository function: GetAllRenditionsbyApplication"))
            {
                try
                {
                    dbSvc = DBServiceFactory.CreateChannel();
                    return dbSvc.Query1DataSet(applicationId);
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllRenditionsbyApplication threw exception: ", x);
                    throw;
                }
                finally
                {
                    dbSvc?.Dispose();
                }
            }
        }

        /// <summary>
        /// Here the service operation has the same name as the repository method, unlike the
        /// lookups around it.
        /// </summary>
        public DataSet GetAllRenditionsIncludePrimarybyApplication(long applicationId)
        {
            VELTATIA.TRS.WCF.DB.Contract.IDBDmsRenditionService dbSvc = null;

            using (var t = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBDmsRenditionRepository function: GetAllRenditionsIncludePrimarybyApplication"))
            {
                try
                {
                    dbSvc = DBServiceFactory.CreateChannel();
                    return dbSvc.GetAllRenditionsIncludePrimarybyApplication(applicationId);
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllRenditionsIncludePrimarybyApplication threw exception: ", x);
                    throw;
                }
                finally
                {
                    dbSvc?.Dispose();
                }
            }
        }

        /// <summary>
        /// Maps to Query2DataSet, with both arguments in the same order. parentTemplateNodeId is a
        /// string and is not checked for null or empty here.
        /// </summary>
        public DataSet GetAllRenditionsbyParentTemplate(long applicationId, string parentTemplateNodeId)
        {
            VELTATIA.TRS.WCF.DB.Contract.IDBDmsRenditionService dbSvc = null;

            using (var t = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBDmsRenditionRepository function: GetAllRenditionsbyParentTemplate"))
            {
                try
                {
                    dbSvc = DBServiceFactory.CreateChannel();
                    return dbSvc.Query2DataSet(applicationId, parentTemplateNodeId);
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllRenditionsbyParentTemplate threw exception: ", x);
                    throw;
                }
                finally
                {
                    dbSvc?.Dispose();
                }
            }
        }

        /// <summary>
        /// Maps to Execute2DataSet, not to Query2DataSet as GetAllRenditionsbyParentTemplate does.
        /// The two take the same argument types, so swapping them would still compile but call a
        /// different service operation.
        /// </summary>
        public DataSet GetAllRenditionsbyTemplate(long applicationId, string templateNodeId)
        {
            VELTATIA.TRS.WCF.DB.Contract.IDBDmsRenditionService dbSvc = null;

            using (var t = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBDmsRenditionRepository function: GetAllRenditionsbyTemplate"))
            {
                try
                {
                    dbSvc = DBServiceFactory.CreateChannel();
                    return dbSvc.Execute2DataSet(applicationId, templateNodeId);
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllRenditionsbyTemplate threw exception: ", x);
                    throw;
                }
                finally
                {
                    dbSvc?.Dispose();
                }
            }
        }

        /// <summary>
        /// Unlike Update, this passes only the key and the status string. The long? it returns is
        /// the service's result, unchanged.
        /// </summary>
        public long? UpdateStatusByDmsRenditionKey(long dmsRenditionKey, string status)
        {
            VELTATIA.TRS.WCF.DB.Contract.IDBDmsRenditionService dbSvc = null;

            using (var t = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBDmsRenditionRepository function: UpdateStatusByDmsRenditionKey"))
            {
                try
                {
                    dbSvc = DBServiceFactory.CreateChannel();
                    return dbSvc.UpdateStatusByDmsRenditionKey(dmsRenditionKey, status);
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateStatusByDmsRenditionKey threw exception: ", x);
                    throw;
                }
                finally
                {
                    dbSvc?.Dispose();
                }
            }
        }
    }
}
