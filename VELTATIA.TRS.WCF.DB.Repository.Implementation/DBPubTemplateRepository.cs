/*
 * Forwards template writes and DataSet queries to a template service channel. The queries select
 * templates by type or by arrays of keys. Each method opens a timer scope, creates a fresh channel
 * from the inherited DBServiceFactory, makes one call, logs and rethrows failures, and disposes
 * the channel in finally. Nothing is cached between calls, so the methods are independent and may
 * run in any order.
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
    public class DBPubTemplateRepository : DBBaseRepository<IDBPubTemplateServiceFactory, IDBPubTemplateService>, IDBPubTemplateRepository
    {
        /// <summary>
        /// Static logger shared by all methods, named by the declaring type obtained through
        /// reflection.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public long? AddNew(IpubTemplate param)
        {
            // Starts null so the finally block can tell whether a channel was actually created
            // before disposing it.
            IDBPubTemplateService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPubTemplateRepository function: " + "AddNew"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.AddNew(param);
                }
                catch (Exception e)
                {
                    // Written at error level only when that level is enabled, then rethrown with
                    // the original stack trace by the bare throw.
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", e);
                    throw;
                }
                finally
                {
                    // Disposes the channel whether the call returned or threw, so no channel
                    // outlives one call.
                    client?.Dispose();
                }
            }
        }

        public long? Delete(long param)
        {
            IDBPubTemplateService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPubTemplateRepository function: " + "Delete"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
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

        public DataSet GetRelatedDmsRenditionsOfTemplatesByTemplateType(long type)
        {
            IDBPubTemplateService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPubTemplateRepository function: " + "GetRelatedDmsRenditionsOfTemplatesByTemplateType"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // The long template type is cast to int for Query1DataSet, and the resulting
                    // DataSet is returned unchanged.
                    return client.Query1DataSet((int)type);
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

        public long? Update(IpubTemplate param)
        {
            IDBPubTemplateService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPubTemplateRepository function: " + "Update"))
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

        public DataSet GetTemplateByIds(long[] keys)
        {
            IDBPubTemplateService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                "Class: DBPubTemplateRepository function: " + "GetTemplateByIds"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // The key array is passed through as given. No check is made here for a null
                    // or empty array, so how those are handled depends on the service.
                    return client.GetTemplateByIds(keys);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetTemplateByIds threw exception: ", e);
                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// type defaults to 1 when omitted, so GetTemplateAndRenditionByIds(keys) behaves like
        /// GetTemplateAndRenditionByIds(keys, 1). The value is cast to int before the service call.
        /// </summary>
        public DataSet GetTemplateAndRenditionByIds(long[] keys, long type = 1)
        {
            IDBPubTemplateService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                "Class: DBPubTemplateRepository function: " + "GetTemplateByIds"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetTemplateAndRenditionByIds(keys, (int)type);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetTemplateAndRenditionByIds threw exception: ", e);
                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the bool result of the service's Execute1Bool for the given key, unlike Delete,
        /// which returns the service's nullable long.
        /// </summary>
        public bool Remove(long param)
        {
            IDBPubTemplateService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: Execute1Bool function: " + "GetRelatedDmsRenditionsOfTemplatesByTemplateType"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // Any exception from channel creation or Execute1Bool is logged and rethrown.
                    // A false result therefore comes only from the service itself, never from a
                    // failure here.
                    return client.Execute1Bool(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Execute1Bool threw exception: ", e);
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
