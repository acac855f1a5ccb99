/*
 * Business contract the job view service delegates to: adding and closing caching jobs, the
 * filtered report, export and delete, lookup by key, and a combined export that can also delete.
 * The optional time zone and format strings default to empty.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.JobView.Entity;
using log4net;

namespace VELTATIA.TRS.Viewer.JobView.Interface
{
    public interface IJobViewBusiness
    {
        long AddCachingJob(CachingJob job);
        int UpdateCachingJob(long jobId, DateTime endTime, JobStatus status);
        List<CachingJob> GetCachingJobExport(CachingJobReportPagingCondition condition, string timeZoneid = "", string timeFormat = "");
        int DeleteCachingJobRecord(CachingJobReportPagingCondition condition);
        JobViewReport GetCachingJobReport(CachingJobReportPagingCondition condition);
        CachingJob GetById(long id);
        /// <summary>
        /// The service fills limitedRecordExport from configuration, and it resolves a
        /// transactional data access only when isDeleted is true.
        /// </summary>
        List<string> ExportAndDeleteCachingJob(CachingJobReportPagingCondition condition, string exportLocation, int limitedRecordExport, Dictionary<string, string> headerReportName, Dictionary<string, string> reportLogHeaderName, List<CachingJobReportCSVModel> jobViewExportedList, LogViewReport logViewReport, bool isDeleted = false);
    }
}
