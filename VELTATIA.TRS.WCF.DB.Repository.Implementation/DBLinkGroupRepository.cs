using System;
using System.Data;
using System.Reflection;
using log4net;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Repository for link groups. Every method opens its own channel from DBServiceFactory, makes
    /// one service call and closes the channel before it returns or rethrows. No channel is shared
    /// between calls.
    /// </summary>
    public class DBLinkGroupRepository : DBBaseRepository<IDBLinkGroupServiceFactory, IDBLinkGroupService>, IDBLinkGroupRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(LmLinkgroup param)
        {
            // Declared outside the try so the finally block can reach it. It stays null if
            // CreateChannel throws, which is why the finally checks for null before disposing.
            IDBLinkGroupService client = null;
            // The timer wraps the whole try/finally, so the measured time includes opening and
            // closing the channel as well as the service call.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLinkAttributeRepository function: AddNew"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.AddNew(param);
                }
                catch (Exception ex)
                {
                    // The IsErrorEnabled check only skips the Log.Error call when error logging is
                    // off. The exception is rethrown either way.
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);

                    // A bare throw keeps the original stack trace, so callers still see the
                    // failure after it has been logged.
                    throw;
                }
                finally
                {
                    // Runs on both success and failure, so the channel is released even when the
                    // service call throws.
                    if (client != null) { client.Dispose(); }
                }
            }
        }

        public long? Delete(long param)
        {
            IDBLinkGroupService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLinkAttributeRepository function: Delete"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Delete(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (client != null) { client.Dispose(); }
                }
            }
        }

        public LmLinkgroup Find(long param)
        {
            IDBLinkGroupService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLinkAttributeRepository function: Find"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Find(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (client != null) { client.Dispose(); }
                }
            }
        }

        /// <summary>
        /// Passes the name as the only argument to Query1DataSet and returns that DataSet
        /// unchanged.
        /// </summary>
        public DataSet GetLinkGroupKey(string linkgroupName)
        {
            IDBLinkGroupService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLinkAttributeRepository function: GetLinkGroupKey"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Query1DataSet(linkgroupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLinkGroupKey threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (client != null) { client.Dispose(); }
                }
            }
        }

        public long? Update(LmLinkgroup param)
        {
            IDBLinkGroupService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLinkAttributeRepository function: Update"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Update(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (client != null) { client.Dispose(); }
                }
            }
        }
    }
}
