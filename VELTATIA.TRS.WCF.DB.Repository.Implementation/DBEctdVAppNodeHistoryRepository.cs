/*
 * Exposes one query through IDBEctdVAppNodeHistoryService, while AddNew, Delete, Find and Update
 * throw NotSupportedException without creating a channel. GetApplicationNodeHistory follows the
 * same sequence as the other repositories here: it opens a timer scope, creates a channel from the
 * inherited factory, runs one query, logs and rethrows any exception, and disposes the channel in
 * finally.
 */
using System.Data;
using System.Reflection;
using System;
using Microsoft.Practices.Unity;
using VELTATIA.TRS.Common.Configuration;
using log4net;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBEctdVAppNodeHistoryRepository : DBBaseRepository<IDBEctdVAppNodeHistoryServiceFactory, IDBEctdVAppNodeHistoryService>, IDBEctdVAppNodeHistoryRepository
    {

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(EctdVAppnodehistory param)
        {
            // Fails at once, before any timer or channel is created, so nothing is logged for
            // these calls; this repository cannot be used for writes or lookups by key.
            throw new NotSupportedException();
        }

        public long? Delete(long param)
        {
            throw new NotSupportedException();
        }

        public EctdVAppnodehistory Find(long param)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// All six filters go to Query6DataTable in the same order. None is checked or defaulted
        /// here, so a null string or DateTime.MinValue reaches the service exactly as given.
        /// </summary>
        public DataTable GetApplicationNodeHistory(string application, int actionCode, string sequence, string username, DateTime startDate, DateTime endDate)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdVAppNodeHistoryRepository function: GetApplicationNodeHistory"))
            {
                IDBEctdVAppNodeHistoryService channel = null;
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Query6DataTable(application, actionCode, sequence, username, startDate, endDate);
                }
                catch (Exception ex)
                {					if (Log.IsErrorEnabled)						Log.Error("GetApplicationNodeHistory threw exception: ", ex);						throw;				}				finally				{					channel?.Dispose();				}			}		}

        public long? Update(EctdVAppnodehistory param)
        {
            throw new NotSupportedException();
        }
    }
}
