/*
 * The same grouped-submission operations for eCTD 4, with the primary submissions typed as
 * IGroupSubmission and IsGroupedSubmissionECTD4 in place of the version test.
 */
using System.Collections.Generic;
using System;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using log4net;

namespace VELTATIA.TRS.Viewer.Agents.Interface
{
    public interface IGroupedSubmissionManagerEctd4
    {
        void SaveGroupedSubmission(EctdApplication dbPrimaryEctdDossier, IGroupSubmission _dmsPrimarySubmission, IGroupSubmission _dbPrimarySubmission,Action<Submission, EctdApplication> internalAction);
        List<Submission> UpdateNonPrimarySubmissionInfo(EctdApplication dbDossier, IList<Submission> dbSubmissions, IList<string> applicationNumbers, Action<Submission, EctdApplication> internalAction);
        bool IsGroupedSubmissionECTD4(Submission submission);
    }
}
