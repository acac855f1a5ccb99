/*
 * Fetches a report DataTable of audit-trail rows by passing an action code, a user name and a date
 * range straight to the service's Query4DataTable. The single method creates a channel per call,
 * times the call, logs and rethrows failures, and always disposes the channel.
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
    public class DBPubVAuditTrailRepository : DBBaseRepository<IDBPubVAuditTrailServiceFactory, IDBPubVAuditTrailService>, IDBPubVAuditTrailRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public DataTable GetPubVAuditTrailForReport(int actionCode, string userName, DateTime startDate, DateTime endDate)
        {
            IDBPubVAuditTrailService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPubVAuditTrailRepository function: " + "GetPubVAuditTrailForReport"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // All four filters go to the service in this order. The dates are not checked
                    // here, so a start date after the end date is sent as is.
                    return client.Query4DataTable(actionCode, userName, startDate, endDate);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetPubVAuditTrailForReport threw exception: ", e);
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
