/*
 * Gives callers publication history through a service channel that is created for a single call
 * and disposed in finally. AddNew, Delete, GetPublicationHistory and GetAllPublicationHistoryInfo
 * all open a labelled timing scope, get a channel from the inherited DBServiceFactory, forward
 * their argument, and return the service's answer unchanged. Any exception is logged at error
 * level when that level is on and then rethrown with its original stack trace.
 */
using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    using VELTATIA.TRS.Common.Data.Domain;
    using VELTATIA.TRS.Common.Logging.Timer;

    public class DBPublicationHistoryRepository : DBBaseRepository<IDBPublicationHistoryServiceFactory, IDBPublicationHistoryService>,
        IDBPublicationHistoryRepository
    {
        /// <summary>
        /// The logger takes this class as its name through the declaring type of the static
        /// initializer.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region IRepository<IpubPublicationhistory> Members

        /// <summary>
        /// Returns the service's long? for the added IpubPublicationhistory, passing null through
        /// unchanged.
        /// </summary>
        public long? AddNew(IpubPublicationhistory param)
        {
            // Stays null if CreateChannel throws, which is why disposal in finally uses ?.
            IDBPublicationHistoryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPublicationHistoryRepository function: AddNew"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.AddNew(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    channel?.Dispose();
                }
            }
        }

        public IpubPublicationhistory Find(long param)
        {
            throw new NotImplementedException();
        }

        public long? Update(IpubPublicationhistory param)
        {
             throw new NotImplementedException();
        }

        /// <summary>
        /// Forwards the key to the service's Delete inside the same timing and dispose sequence as
        /// AddNew.
        /// </summary>
        public long? Delete(long param)
        {
            IDBPublicationHistoryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPublicationHistoryRepository function: Delete"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Delete(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    throw;
                }
                finally
                {
                    channel?.Dispose();
                }
            }
        }

        #endregion

        #region IDBPublicationHistoryRepository Members

        /// <summary>
        /// GetPublicationHistory maps onto the service operation Query1DataSet, and the key goes to
        /// it unchanged.
        /// </summary>
        public DataSet GetPublicationHistory(long publicationKey)
        {
            IDBPublicationHistoryService channel = null;
            // The timing label is built from two string pieces; it is a single string naming class
            // and method like the others.
            using (LogTimerFactory.DatabaseRunTimer(Log,
                "Class: DBPublicationHistoryRepository function: GetPublicationHistory"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Query1DataSet(publicationKey);
                }
                catch (Exception ex)
                {
                    // Logging happens before the rethrow, so each failure is recorded once here
                    // even if callers log it again.
                    if (Log.IsErrorEnabled) Log.Error("GetPublicationHistory threw exception: ", ex);
                    throw;
                }
                finally
                {
                    channel?.Dispose();
                }
            }
        }

        /// <summary>
        /// Passes actionCode to the service operation of the same name and returns its DataSet; no
        /// filtering happens in this class.
        /// </summary>
        public DataSet GetAllPublicationHistoryInfo(long actionCode)
        {
            IDBPublicationHistoryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log,
                "Class: DBPublicationHistoryRepository function: GetAllPublicationHistoryInfo"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.GetAllPublicationHistoryInfo(actionCode);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllPublicationHistoryInfo threw exception: ", ex);
                    throw;
                }
                finally
                {
                    // Disposes the channel once the DataSet has been obtained, or after a failure;
                    // a null channel is skipped.
                    channel?.Dispose();
                }
            }
        }

        #endregion
    }
}
