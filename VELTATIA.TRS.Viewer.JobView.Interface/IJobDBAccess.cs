/*
 * Contract for storing caching jobs: inserting one and getting its new key, closing a job with an
 * end time and status, and lookups by key or by machine and type. It also covers filtered paged
 * reads, exports and deletes, and extends IDbTransaction so one instance can carry a transaction.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.JobView.Entity;

namespace VELTATIA.TRS.Viewer.JobView.DataAccess.Interface
{
    public interface IJobDBAccess : IDbTransaction
    {
        long Add(CachingJob job);

        int Update(long jobId, DateTime endTime, JobStatus status);

        CachingJob GetById(long id);

        List<CachingJob> GetUnFinishedJobs(string machineName, JobType jobType);

        JobViewReport GetCachingJobRecordByPaging(CachingJobReportPagingCondition condition);

        List<CachingJob> GetCachingJobRecordExport(CachingJobReportPagingCondition condition);

        int DeleteCachingJobRecord(CachingJobReportPagingCondition condition);

        void DeleteCachingJobAndCachingLogRecord(long[] jobIds);
    }
}
