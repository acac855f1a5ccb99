using System;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    using System.Reflection;
    using VELTATIA.TRS.Common.Data.Domain;
    using VELTATIA.TRS.Common.Data.Interface;
    using VELTATIA.TRS.Common.Logging.Timer;
    using VELTATIA.TRS.WCF.DB.Contract;
    using VELTATIA.TRS.WCF.DB.Repository.Interface;
    using log4net;

    /// <summary>
    /// AddNew opens its own channel and closes it once the call is done, so nothing is shared
    /// between calls.
    /// </summary>
    public class DBJobQueueHistoryRepository : DBBaseRepository<IDBJobQueueHistoryServiceFactory, IDBJobQueueHistoryService>, IDBJobQueueHistoryRepository
    {
        /// <summary>
        /// The logger is named after this class, so its timer and error entries can be filtered by
        /// repository.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(VelvovoJobqueuehistory param)
        {
            // Declared outside the try so the finally block can reach it. It stays null if
            // CreateChannel throws.
            IDBJobQueueHistoryService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueHistoryRepository function: AddNew"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();

                    return DBService.AddNew(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    // A bare throw keeps the original stack trace for the caller.
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }

        public VelvovoJobqueuehistory Find(Int64 param)
        {
            throw new NotImplementedException();
        }
        public long? Update(VelvovoJobqueuehistory param)
        {
            throw new NotImplementedException();
        }
        public long? Delete(Int64 param)
        {
            throw new NotImplementedException();
        }
    }
}
