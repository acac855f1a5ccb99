/*
 * Declares how caching work is recorded: jobs, tied to a dossier or to a repository with a job
 * type, status and machine name, and log entries that each carry a job id and an action and mark a
 * submission, dossier, metadata object or monitored repository as completed or failed. Every log
 * method takes a job id, which ties its entries to a job added earlier and later moved on by
 * UpdateCachingJob or UpdateJobFinished.
 */
using System.Collections.Generic;
using System.Configuration;
using System;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.JobView.Entity;
using log4net;

namespace VELTATIA.TRS.Viewer.Agents.Interface
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;

    public interface IJobLogger
    {
        void FixUnfinishedJobs(string machineName, JobType jobType);
        CachingJob AddCachingJob(Dossier dossier, JobType jobType, JobStatus status, string machineName, bool isManualCache = false);
        long AddCachingJob(CachingJob job);
        void UpdateCachingJob(Int64 jobId, JobStatus status);
        void UpdateJobFinished(long jobId);
        long AddCachingLogSubmissionCompleted(Dossier application, Submission submission, long jobId, string action);
        /// <summary>
        /// The optional error text and the three extra parameters default to empty strings, not
        /// null.
        /// </summary>
        long AddCachingLogSubmissionFailed(Dossier application, Submission submission, long jobId, string action, string errorMessage = "", string param1 = "", string param2 = "", string param3 = "");
        long AddCachingLogDossierFailed(Dossier application, long jobId, string action, string errorMessage = "");
        long AddCachingLogDossierCompleted(Dossier application, long jobId, string action);
        long AddCachingLogDossier(string objectName, long jobId, string action, string stringResourceId);
        long AddCachingLogDossier(CachingLog log);
        long AddCachingLogMetadataFailed(long jobId, string action, string objectName, string errorMessage = "");
        /// <summary>
        /// Takes the same dossier, job type, machine name and manual flag as AddCachingJob; the
        /// overload below takes a job the caller already holds.
        /// </summary>
        void ExecuteActionInOneCacheJob(Dossier dossier, JobType jobType, string machineName, Action<CachingJob> invokeMethod, bool isManualCache = false);
        void ExecuteActionInOneCacheJob(CachingJob job, Action<CachingJob> invokeMethod);
        ApplicationType ConvertDossierTypeToApplicationType(string dossierType);
        CachingJob CreateCachingJob(Dossier dossier, string machineName, JobType jobType, bool isManual);
        long AddCachingJobForRepository(int repositoryKey, DossierStage dossierStage, JobType jobType, JobStatus status, string machineName);
        long AddCachingLogForMonitoringRepositoryFailed(Int64 cachingJobId, ArchiveRepository archiveRepository, string errorMessage);
        long AddCachingLogForMonitoringRepositoryFailed(Int64 cachingJobId, EctdConnection connection, string errorMessage);
    }
}
