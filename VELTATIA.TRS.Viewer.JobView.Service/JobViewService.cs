/*
 * Serves the caching-job report, the log report for one job, and the export (with optional delete)
 * of filtered jobs. Each call resolves a data access object and a business object from the DI
 * container, passes the data access into the business and delegates to it. Failures are logged and
 * rethrown unchanged. ProcessServiceOperationCompleted runs on every exit, after success or after
 * the rethrow. The export also reads its row limit from the viewer configuration.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using VELTATIA.TRS.Viewer.Common.Service;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.JobView.DataAccess.Interface;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.JobView.Interface;
using VELTATIA.TRS.Viewer.JobView.Service.Contract;
using VELTATIA.TRS.Viewer.Plugin;

namespace VELTATIA.TRS.Viewer.JobView.Service.Impl
{
    /// <summary>
    /// The caching-job report service: reads go through a data access object without a
    /// transaction; the export-and-delete runs in one transaction that the job business commits
    /// or rolls back. Each operation logs a failure and rethrows it.
    /// </summary>
    public class JobViewService : BaseService, IJobViewService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The export's row limit is looked up under this entry, with the value below passed to the
        /// lookup as its fallback.
        /// </summary>
        private const string MAX_RECORDS_TO_EXPORT = "CachingJob.MaxRecordsToExport";
        private const int DEFAULT_MAX_RECORDS_TO_EXPORT = 10000;

        public JobViewReport GetCachingJobReport(CachingJobReportPagingCondition condition)
        {
            try
            {
                // false because a report only reads, so its data access is resolved without a
                // transaction.
                return CreateJobViewBusiness(false).GetCachingJobReport(condition);
            }
            catch (Exception ex)
            {
                Log.Error("Cannot get the caching job report.", ex);
                throw;
            }
            finally
            {
                ProcessServiceOperationCompleted();
            }
        }

        public LogViewReport GetCachingLogRecordByLogCondition(CachingLogReportPagingCondition condition)
        {
            try
            {
                // The log data access is always resolved without a transaction.
                return CreateLogViewBusiness().GetCachingLogRecordByLogCondition(condition);
            }
            catch (Exception ex)
            {
                Log.Error("Cannot get the caching log report.", ex);
                throw;
            }
            finally
            {
                ProcessServiceOperationCompleted();
            }
        }

        public List<string> ExportAndDeleteCachingJob(CachingJobReportPagingCondition condition, string exportLocation, Dictionary<string, string> headerReportName,
            Dictionary<string, string> reportLogHeaderName, List<CachingJobReportCSVModel> jobViewExportedList, LogViewReport logViewReport, bool isDeleted)
        {
            try
            {
                // The job business splits the logs into files of this many rows; a limit below 1 would never end.
                var limit = ViewerAppSettings.GetViewerConfigValue(MAX_RECORDS_TO_EXPORT, DEFAULT_MAX_RECORDS_TO_EXPORT);
                // For example, a configured 0 or -20 becomes 10000, while 500 is passed on
                // unchanged.
                if (limit < 1) limit = DEFAULT_MAX_RECORDS_TO_EXPORT;
                // isDeleted also chooses the transaction. A plain export gets a non-transactional
                // data access, and only an export that deletes gets a transactional one.
                return CreateJobViewBusiness(isDeleted).ExportAndDeleteCachingJob(condition, exportLocation, limit, headerReportName, reportLogHeaderName,
                    jobViewExportedList, logViewReport, isDeleted);
            }
            catch (Exception ex)
            {
                Log.Error("Cannot export the caching jobs.", ex);
                throw;
            }
            finally
            {
                ProcessServiceOperationCompleted();
            }
        }

        private static IJobViewBusiness CreateJobViewBusiness(bool isTransaction)
        {
            // The flag goes to the container as the data access's constructor argument, and that
            // same data access instance is then passed into the business.
            var dbAccess = DIContainerAccess.Instance.Resolve<IJobDBAccess>(new List<object> { isTransaction });
            return DIContainerAccess.Instance.Resolve<IJobViewBusiness>(new List<object> { dbAccess });
        }

        private static ILogViewBusiness CreateLogViewBusiness()
        {
            var dbAccess = DIContainerAccess.Instance.Resolve<ILogDBAccess>(new List<object> { false });
            return DIContainerAccess.Instance.Resolve<ILogViewBusiness>(new List<object> { dbAccess });
        }
    }
}
