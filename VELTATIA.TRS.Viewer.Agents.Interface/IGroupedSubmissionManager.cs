/*
 * Declares grouped US submission handling: saving from the primary submission as found in the DMS
 * and in the database, a version test, and updating non-primary submissions for given application
 * numbers. Both writers take a callback of Submission and EctdApplication.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Region.US.Entity;
using log4net;

namespace VELTATIA.TRS.Viewer.Agents.Interface
{
    public interface IGroupedSubmissionManager
    {
        void SaveGroupedSubmission(EctdApplication dbPrimaryEctdDossier, UsSubmission dmsPrimarySubmission, UsSubmission dbPrimarySubmission, Action<Submission, EctdApplication> internalAction);
        bool IsUsSubmissionVer33(Submission submission);
        List<Submission> UpdateNonPrimarySubmissionInfo(EctdApplication dbDossier, IList<Submission> dbSubmissions, IList<string> applicationNumbers, Action<Submission, EctdApplication> internalAction);
    }
}
