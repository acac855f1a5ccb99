/*
 * Wraps the folder node lock database service as a repository. Each method creates its own channel
 * from the inherited factory, passes its arguments to the matching channel operation and returns
 * the result unchanged. Calls run inside a DatabaseRunTimer scope, log failures at error level and
 * rethrow them, and dispose the channel in finally. Several operations take a DateTime limit
 * alongside keys. That value is passed through without adjustment, so its time zone and meaning
 * rest with the caller and the service.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using Tortoise = VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBFolderNodeLockRepository : DBBaseRepository<IDBFolderNodeLockServiceFactory, IDBFolderNodeLockService>,
        IDBFolderNodeLockRepository
    {
        /// <summary>
        /// Static logger named after DBFolderNodeLockRepository through reflection.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region IDBFolderNodeLockService Members

        /// <summary>
        /// Returns the service's string result for the new lock unchanged; param is not validated
        /// here.
        /// </summary>
        public string AddFolderNodeLock(FolderNodeLock param)
        {
            IDBFolderNodeLockService channel = null;
            using (Tortoise.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeLockRepository function: AddFolderNodeLock"))
            {
                try
                {
                    // The channel is created inside the try, so a failure here is logged and
                    // rethrown like a failure of the call itself.
                    channel = DBServiceFactory.CreateChannel();
                    return channel.AddFolderNodeLock(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddFolderNodeLock threw exception: ", e);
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
        /// Deletes by key through the channel; the nullable long from the service comes back as is.
        /// </summary>
        public long? DeleteFolderNodeLock(long folderNodeLockKey)
        {
            IDBFolderNodeLockService channel = null;
            using (Tortoise.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeLockRepository function: DeleteFolderNodeLock"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.DeleteFolderNodeLock(folderNodeLockKey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteFolderNodeLock threw exception: ", e);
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
        /// The cutoff date goes to the service untouched; which locks it removes is decided there.
        /// </summary>
        public long? DeleteFolderNodeLockByLimitedDateTime(DateTime limitedLockDate)
        {
            IDBFolderNodeLockService channel = null;
            using (Tortoise.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeLockRepository function: DeleteFolderNodeLockByLimitedDateTime"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.DeleteFolderNodeLockByLimitedDateTime(limitedLockDate);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteFolderNodeLockByLimitedDateTime threw exception: ", e);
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
        /// Single-key overload; it shares the name GetFolderNodeLock and the same timer label with
        /// the list overload, so their timings cannot be told apart by label.
        /// </summary>
        public IList<FolderNodeLock> GetFolderNodeLock(long submissionKey, DateTime limitedLockDate)
        {
            IDBFolderNodeLockService channel = null;
            using (Tortoise.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeLockRepository function: GetFolderNodeLock"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.GetFolderNodeLock(submissionKey, limitedLockDate);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetFolderNodeLock threw exception: ", e);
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
        /// Returns the channel's result, which may be null, without checks.
        /// </summary>
        public FolderNodeLock FindFolderNodeLock(long folderNodeKey, DateTime limitLockDate)
        {
            IDBFolderNodeLockService channel = null;
            using (Tortoise.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeLockRepository function: FindFolderNodeLock"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.FindFolderNodeLock(folderNodeKey, limitLockDate);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindFolderNodeLock threw exception: ", e);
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
        /// Same pattern as AddFolderNodeLock, but the service returns a nullable long.
        /// </summary>
        public long? UpdateFolderNodeLock(FolderNodeLock param)
        {
            IDBFolderNodeLockService channel = null;
            using (Tortoise.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeLockRepository function: UpdateFolderNodeLock"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.UpdateFolderNodeLock(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateFolderNodeLock threw exception: ", e);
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
        /// List overload: the keys list is handed over as is, with no null or empty check, and its
        /// error log text reads "throws an exception" rather than "threw exception", which matters
        /// when searching logs.
        /// </summary>
        public IList<FolderNodeLock> GetFolderNodeLock(IList<long> submissionKeys, DateTime limitedLockDate)
        {
            IDBFolderNodeLockService channel = null;
            using (Tortoise.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeLockRepository function: GetFolderNodeLock"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.GetFolderNodeLock(submissionKeys, limitedLockDate);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetFolderNodeLock throws an exception: ", e);
                    throw;
                }
                finally
                {
                    // Same null guard as the other methods, so a failed CreateChannel leaves the
                    // original exception intact.
                    if (channel != null) channel.Dispose();
                }
            }
        }

        #endregion
    }
}
