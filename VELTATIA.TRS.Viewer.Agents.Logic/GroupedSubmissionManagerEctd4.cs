/*
 * Handles eCTD 4 grouped submissions for the US region. Saving and updating non-primary
 * submissions are passed unchanged to the CachingEctd4GroupedSubmission base, and this class
 * supplies the US submission type through the CopyTo override. IsGroupedSubmissionECTD4 picks out
 * submissions whose RegionName is "US" in any letter case. The constructor hands the user, job
 * logger and caching job ID to the base and keeps the logger and ID locally as well.
 */
using log4net;
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Agents.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd4.Region.Entity;
using VELTATIA.TRS.Viewer.Ectd4.Region.US.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Utilities;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    public class GroupedSubmissionManagerEctd4 : CachingEctd4GroupedSubmission, IGroupedSubmissionManagerEctd4
    {
        private static ILog _log = LogManager.GetLogger(typeof(GroupedSubmissionManager));

        protected IJobLogger BusinessLogger { get; } = null;

        private long _cachingJobID = 0;

        public GroupedSubmissionManagerEctd4(TrsVwrUser user, IJobLogger jobLogger, long cachingJobID)
            : base(user, jobLogger, cachingJobID)
        {
            BusinessLogger = jobLogger;
            _cachingJobID = cachingJobID;
        }

        /// <summary>
        /// The DMS-side and database-side primary submissions and internalAction reach the base
        /// unchanged.
        /// </summary>
        public virtual void SaveGroupedSubmission(EctdApplication dbPrimaryEctdDossier, IGroupSubmission _dmsPrimarySubmission, IGroupSubmission _dbPrimarySubmission,Action<Submission, EctdApplication> internalAction)
        {
            base.SaveGroupedSubmissionEctd4(dbPrimaryEctdDossier, _dmsPrimarySubmission, _dbPrimarySubmission, internalAction);
        }

        public List<Submission> UpdateNonPrimarySubmissionInfo(EctdApplication dbDossier, IList<Submission> dbSubmissions, IList<string> applicationNumbers, Action<Submission, EctdApplication> internalAction)
        {
            return base.UpdateNonPrimarySubmissionInfoEctd4(dbDossier, dbSubmissions, applicationNumbers, internalAction);
        }

        public bool IsGroupedSubmissionECTD4(Submission submission)
        {
            // With ignoreCase true, "us" or "Us" also give 0. A null RegionName compares lower
            // than "US", so it yields false instead of throwing.
            return string.Compare(submission.RegionName, "US", true) == 0;
        }

        /// <summary>
        /// Converts the primary submission through CopyTo with Submission as the source type and
        /// UsEctd4Submission as the target, returning it as an Ectd4Submission.
        /// </summary>
        public override Ectd4Submission CopyToEctd4SubmissionFromRegionSubmisson(Ectd4Submission priSubmission)
        {
            return ((Submission)priSubmission).CopyTo<Submission, UsEctd4Submission>();
        }
    }
}
