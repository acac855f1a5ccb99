/*
 * Declares the access to submission validation records: the latest record per submission, all
 * records of a dossier or a submission, one record by validation key, adding and deleting records,
 * status updates and a per-dossier repository check.
 */
using System.Collections.Generic;
using System;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using log4net;

namespace VELTATIA.TRS.Viewer.Dossier.Interface
{
    public interface IValidateSubmissionBusiness
    {
        /// <summary>
        /// Submission ids are passed as int here, while the other lookups take long keys.
        /// </summary>
        List<ValidateSubmission> GetLatestValidateBySubmissionIds(List<int> submissionIds);
        List<ValidateSubmission> GetValidateSubmissionsByDossierKey(long dossierKey);
        List<ValidateSubmission> GetValidateSubmissionsBySubmissionKey(long submissionKey);
        ValidateSubmission GetValidateSubmissionByValidationKey(long validationKey);
        bool IsTortenexNonHierarchyRepository(long dossierKey);
        bool AddValidateSubmission(ValidateSubmission model);
        bool UpdateValidationStatus(long validationKey, string validationStatus);
        void DeleteValidateSubmission(long id);
    }
}
