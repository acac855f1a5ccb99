/*
 * Contract of the job view service: the job report, one job's log report, and export with optional
 * delete. The export row limit is not a parameter, because the implementation reads it from
 * configuration.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.JobView.Entity;

namespace VELTATIA.TRS.Viewer.JobView.Service.Contract
{
    public interface IJobViewService
    {
        JobViewReport GetCachingJobReport(CachingJobReportPagingCondition condition);

        LogViewReport GetCachingLogRecordByLogCondition(CachingLogReportPagingCondition condition);

        List<string> ExportAndDeleteCachingJob(CachingJobReportPagingCondition condition, string exportLocation, Dictionary<string, string> headerReportName,
            Dictionary<string, string> reportLogHeaderName, List<CachingJobReportCSVModel> jobViewExportedList, LogViewReport logViewReport, bool isDeleted);
    }
}
