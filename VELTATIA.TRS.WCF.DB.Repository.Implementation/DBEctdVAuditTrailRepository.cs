/*
 * Exposes two report queries through IDBEctdVAuditTrailService, while AddNew, Delete, Find and
 * Update throw NotSupportedException without touching the service. Each report method opens a
 * timer scope, creates a fresh channel from the inherited factory, forwards its arguments to one
 * query, logs and rethrows any exception, and disposes the channel in finally.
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
    public class DBEctdVAuditTrailRepository : DBBaseRepository<IDBEctdVAuditTrailServiceFactory, IDBEctdVAuditTrailService>, IDBEctdVAuditTrailRepository
    {

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(EctdVAudittrail param)
        {
            // Throws before any channel or timer is created, so these calls are neither timed nor
            // logged.
            throw new NotSupportedException();
        }

        public long? Delete(long param)
        {
            throw new NotSupportedException();
        }

        public EctdVAudittrail Find(long param)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The arguments go to Query4DataTable in the same order; here the action code is a single
        /// int, whereas the monthly report takes its codes as one string.
        /// </summary>
        public DataTable GetAuditTrailReport(int actionCode, string userName, DateTime startDate, DateTime endDate)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdVAuditTrailRepository function: GetAuditTrailReport"))
            {
                IDBEctdVAuditTrailService channel = null;
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Query4DataTable(actionCode, userName, startDate, endDate);
                }
                catch (Exception ex)
                {					if (Log.IsErrorEnabled)						Log.Error("GetAuditTrailReport threw exception: ", ex);						throw;				}				finally				{					channel?.Dispose();				}			}		}

        /// <summary>
        /// actionCodes is handed to Query3DataTable as a single string; its format is neither
        /// parsed nor checked in this layer, and the dates are passed through unchanged.
        /// </summary>
        public DataTable GetSubmissionByMonthReport(string actionCodes, DateTime startDate, DateTime endDate)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdVAuditTrailRepository function: GetAuditTrailReport"))
            {
                IDBEctdVAuditTrailService channel = null;
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Query3DataTable(actionCodes, startDate, endDate);
                }
                catch (Exception ex)
                {					if (Log.IsErrorEnabled)						Log.Error("GetAuditTrailReport threw exception: ", ex);						throw;				}				finally				{					channel?.Dispose();				}			}		}

        public long? Update(EctdVAudittrail param)
        {
            throw new NotSupportedException();
        }
    }
}
