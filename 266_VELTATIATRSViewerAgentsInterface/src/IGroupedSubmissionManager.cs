using System.Collections.Generic;
using System.Linq;
using System;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Region.US.Entity;
using VELTATIA.TRS.Viewer.Ectd.Region.US.V3_3.Entity;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Utilities;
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
