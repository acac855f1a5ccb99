/*
 * Passes each metadata operation through to a service channel without changing its arguments or
 * result. Every public method follows the same sequence: it opens a timer scope, creates a new
 * channel from the inherited DBServiceFactory, makes exactly one call on it, logs and rethrows any
 * exception, and then disposes the channel. No channel or other state is kept between calls, so
 * the methods can be called in any order. The only member they share is the static logger.
 */
using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;


namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBPubMetaDataRepository : DBBaseRepository<IDBPubMetaDataServiceFactory, IDBPubMetaDataService>, IDBPubMetaDataRepository
    {
        /// <summary>
        /// One logger serves the whole class. It is named after the declaring type found by
        /// reflection, so output from every method here is grouped under that type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public long? AddNew(IpubMetadata param)
        {
            // Declared outside the try and set to null so the finally block can see it. If
            // CreateChannel throws, it stays null and the null-conditional dispose skips it.
            IDBPubMetaDataService client = null;
            // The timer scope wraps the try, catch and finally, so the measured span covers
            // channel creation, the remote call and channel disposal. It is closed even when an
            // exception escapes.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPubMetaDataRepository function: " + "AddNew"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.AddNew(param);
                }
                catch (Exception e)
                {
                    // IsErrorEnabled is checked first so nothing is written when error logging is
                    // turned off. The bare throw then rethrows the same exception with its
                    // original stack trace, leaving handling to the caller.
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", e);
                    throw;
                }
                finally
                {
                    // Runs on both the success and the failure path, so every channel created here
                    // is disposed after its single call.
                    client?.Dispose();
                }
            }
        }

        public long? Delete(long param)
        {
            IDBPubMetaDataService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPubMetaDataRepository function: " + "Delete"))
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

        public IpubMetadata Find(long param)
        {
            IDBPubMetaDataService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPubMetaDataRepository function: " + "Find"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Find(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", e);
                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        public DataSet GetMetaDataByEntryKey(long entryKey)
        {
            IDBPubMetaDataService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPubMetaDataRepository function: " + "GetMetaDataByEntryKey"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // Forwards entryKey unchanged to the service's Query1DataSet and returns its
                    // DataSet as is.
                    return client.Query1DataSet(entryKey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetMetaDataByEntryKey threw exception: ", e);
                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        public DataSet GetMetaDataByName(string metaDataName)
        {
            IDBPubMetaDataService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPubMetaDataRepository function: " + "GetMetaDataByName"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetMetaDataByName(metaDataName);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetMetaDataByName threw exception: ", e);
                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        public long? Update(IpubMetadata param)
        {
            IDBPubMetaDataService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPubMetaDataRepository function: " + "Update"))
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
    }
}
