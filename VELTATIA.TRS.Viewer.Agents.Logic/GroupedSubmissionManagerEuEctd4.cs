/*
 * Handles eCTD 4 grouped submissions for the EU region in the same way as the US manager,
 * differing only in the region test and the target submission type. Saving and non-primary updates
 * are forwarded unchanged to the CachingEctd4GroupedSubmission base. IsGroupedSubmissionECTD4
 * accepts submissions whose RegionName is "EU", ignoring case. The constructor gives the user, job
 * logger and caching job ID to the base and also stores the logger and ID locally.
 */
using log4net;
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Agents.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd4.Region.Entity;
using VELTATIA.TRS.Viewer.Ectd4.Region.EU.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Utilities;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    public class GroupedSubmissionManagerEuEctd4 : CachingEctd4GroupedSubmission, IGroupedSubmissionManagerEctd4
    {
        private static ILog _log = LogManager.GetLogger(typeof(GroupedSubmissionManager));

        protected IJobLogger BusinessLogger { get; } = null;

        private long _cachingJobID = 0;

        public GroupedSubmissionManagerEuEctd4(TrsVwrUser user, IJobLogger jobLogger, long cachingJobID)
            : base(user, jobLogger, cachingJobID)
        {
            BusinessLogger = jobLogger;
            _cachingJobID = cachingJobID;
        }

        public bool IsGroupedSubmissionECTD4(Submission submission)
        {
            // A null RegionName compares lower than "EU" and gives false, while "eu" or "Eu" give
            // true.
            return string.Compare(submission.RegionName, "EU", true) == 0;
        }

        /// <summary>
        /// The arguments reach the base unchanged, including internalAction.
        /// </summary>
        public void SaveGroupedSubmission(EctdApplication dbPrimaryEctdDossier, IGroupSubmission _dmsPrimarySubmission, IGroupSubmission _dbPrimarySubmission , Action<Submission, EctdApplication> internalAction)
        {
            base.SaveGroupedSubmissionEctd4(dbPrimaryEctdDossier, _dmsPrimarySubmission, _dbPrimarySubmission, internalAction);
        }

        public List<Submission> UpdateNonPrimarySubmissionInfo(EctdApplication dbDossier, IList<Submission> dbSubmissions, IList<string> applicationNumbers, Action<Submission, EctdApplication> internalAction)
        {
            return base.UpdateNonPrimarySubmissionInfoEctd4(dbDossier, dbSubmissions, applicationNumbers, internalAction);
        }

        public override Ectd4Submission CopyToEctd4SubmissionFromRegionSubmisson(Ectd4Submission priSubmission)
        {
            // CopyTo is given Submission as the source type and EuEctd4Submission as the target,
            // and the result is returned as an Ectd4Submission.
            return priSubmission.CopyTo<Submission, EuEctd4Submission>();
        }
    }
}
