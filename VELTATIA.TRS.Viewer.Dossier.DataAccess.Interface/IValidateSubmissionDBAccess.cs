/*
 * Storage for submission validation records. Records can be read by submission, dossier or
 * validation key, or as the latest per submission; they can be inserted, deleted and given a new
 * status. Two lists report validations whose status needs updating and submissions still waiting
 * to be validated.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System;
using VELTATIA.TRS.Viewer.Ectd.Entity;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface
{
    public interface IValidateSubmissionDBAccess
    {
        List<ValidateSubmission> GetLatestValidateBySubmissionIds(List<int> submissionIds);
        List<ValidateSubmission> GetValidateSubmissionsByDossierKey(long dossierKey);
        List<ValidateSubmission> GetValidateSubmissionsBySubmissionKey(long submissionKey);
        ValidateSubmission GetValidateSubmissionByValidationKey(long validationKey);
        int InsertValidateSubmission(ValidateSubmission validateSubmission);
        bool UpdateValidationStatus(long validationKey, string validationStatus);
        bool IsTortenexNonHierarchyRepository(long dossierKey);
        void DeleteValidateSubmission(long id);
        List<ValidateSubmission> GetValidateSubmissionsNeedStatusUpdate();
        List<SubmissionValidation> GetSubmissionNeedToValidate();
    }
}
