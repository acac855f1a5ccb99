using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using log4net;
using VELTATIA.TRS.Viewer.Agents.Caching.Interface;
using VELTATIA.TRS.Viewer.Agents.Interface;
using VELTATIA.TRS.Viewer.Agents.Logic;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd4.Region.Entity;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Job.Service.Configuration;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.Plugin;

namespace VELTATIA.TRS.Viewer.Agents.Caching.Logic
{
    /// <summary>
    /// Caches the submissions of an eCTD dossier that were never cached or changed since: each is
    /// read again from the DMS into the viewer's cache, under one caching job of the dossier that
    /// logs each submission. A grouped eCTD 4 submission brings its non-primary submissions along.
    /// </summary>
    public class CachingAgent : Agent, ICachingAgent
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(CachingAgent));

        public CachingAgent(JobSettingsConfiguration jobSettingsConfiguration)
            : base(jobSettingsConfiguration)
        {
        }

        public override JobType JobType => JobType.eCTDCaching;

        /// <summary>
        /// A run of the agent: the dossiers of the monitored repositories opened since they were last
        /// cached, most recent first.
        /// </summary>
        public override void ProccessTask()
        {
            var dossierTypes = new Collection<string> { EntityConsts.ECTD, EntityConsts.ECTD4, EntityConsts.EAEU };
            foreach (var dossier in JobDossierManager.GetMostRecentUsedDossiers(JobSettings.RepostoryTypeToMonitor, JobSettings.RepostoryNameToMonitor, MachineName, dossierTypes).OfType<EctdApplication>())
            {
                dossier.Submissions = JobDossierManager.GetAllSubmissionsInfo(dossier).ToDictionary(s => s.SequenceNumber);
                ProcessCachingDossier(dossier);
            }
        }

        /// <summary>
        /// Returns SUCCESS_CACHE when every submission to cache was cached (or none was to), else
        /// UNKNOWN_ERROR; the submissions cached take their modification date as their cache date.
        /// </summary>
        public int ProcessCachingDossier(EctdApplication eCTDDossier, bool isManuCache = false)
        {
            var submissions = eCTDDossier.Submissions.Values.Where(s => s.LastCachedDate == DateTime.MinValue || s.LastCachedDate < s.LastModifiedDate).ToList();
            if (submissions.Count == 0)
            {
                return CachingErrorCode.SUCCESS_CACHE;
            }

            var result = CachingErrorCode.SUCCESS_CACHE;
            var job = BusinessLogger.CreateCachingJob(eCTDDossier, MachineName, JobType, isManuCache);
            BusinessLogger.AddCachingJob(job);
            foreach (var submission in submissions)
            {
                try
                {
                    CacheSubmission(submission, eCTDDossier, job);
                    BusinessLogger.AddCachingLogSubmissionCompleted(eCTDDossier, submission, job.Id, CachingServiceOperationType.CACHE);
                }
                catch (Exception ex)
                {
                    _log.Error("Caching submission " + submission.SequenceNumber + CachingCommondOperation.GetLogSubmissionAdditionalInfo(eCTDDossier) + "failed.", ex);
                    BusinessLogger.AddCachingLogSubmissionFailed(eCTDDossier, submission, job.Id, CachingServiceOperationType.CACHE, ex.Message);
                    result = CachingErrorCode.UNKNOWN_ERROR;
                }
            }

            BusinessLogger.UpdateCachingJob(job.Id, result == CachingErrorCode.SUCCESS_CACHE ? JobStatus.Successful : JobStatus.Completed_With_Error);
            return result;
        }

        private void CacheSubmission(Submission submission, EctdApplication dossier, CachingJob job)
        {
            var cached = DIContainerAccess.Instance.ResolveFunc<IEctdDossierService, Submission>(e => e.BuildSubmission(dossier, submission, EctdProcessMode.RefreshCache));
            if (cached is Ectd4Submission && cached.GroupedSubmissionType == GroupedSubmissionType.Primary)
            {
                var groupedManagers = new List<IGroupedSubmissionManagerEctd4> { new GroupedSubmissionManagerEctd4(AgentUser, BusinessLogger, job.Id), new GroupedSubmissionManagerEuEctd4(AgentUser, BusinessLogger, job.Id) };
                groupedManagers.FirstOrDefault(m => m.IsGroupedSubmissionECTD4(cached))?.SaveGroupedSubmission(dossier, (IGroupSubmission)cached, submission as IGroupSubmission,
                    (nonPrimary, nonPrimaryDossier) => CacheSubmission(nonPrimary, nonPrimaryDossier, job));
            }

            submission.LastCachedDate = submission.LastModifiedDate;
            JobDossierManager.UpdateSubmissionLastCachedDate(submission);
        }
    }
}
