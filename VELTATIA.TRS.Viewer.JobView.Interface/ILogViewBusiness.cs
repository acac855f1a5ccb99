/*
 * Business contract over caching logs: adding a step, checking a job's steps for failures, and
 * paged log reports, either by a job filter (optionally with time zone and format) or by one job's
 * log filter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System;
using VELTATIA.TRS.Viewer.JobView.Entity;
using log4net;

namespace VELTATIA.TRS.Viewer.JobView.Interface
{
    public interface ILogViewBusiness
    {
        bool IsAllLogSuccess(long jobId);
        bool AddCachingLog(CachingLog log);
        LogViewReport GetCachingLogRecodByJobCondition(CachingJobReportPagingCondition condition, string timeZoneid = "", string timeFormat = "");
        LogViewReport GetCachingLogRecordByLogCondition(CachingLogReportPagingCondition condition);
    }
}
