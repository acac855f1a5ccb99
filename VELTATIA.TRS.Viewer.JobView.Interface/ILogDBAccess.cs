/*
 * Contract for caching log rows: insert one step, check that none of a job's steps failed, and
 * page the logs by a job filter or for one job.
 */
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.JobView.Entity;

namespace VELTATIA.TRS.Viewer.JobView.DataAccess.Interface
{
    public interface ILogDBAccess : IDbTransaction
    {
        bool Add(CachingLog log);

        bool IsAllLogSuccess(long jobId);

        LogViewReport GetCachingLogRecodByJobCondition(CachingJobReportPagingCondition condition);

        LogViewReport GetCachingLogRecordByLogCondition(CachingLogReportPagingCondition condition);
    }
}
