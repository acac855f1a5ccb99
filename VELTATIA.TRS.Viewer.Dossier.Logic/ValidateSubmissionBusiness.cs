/*
 * Passes calls for validation records straight through to the injected data access object, adding
 * only error handling. Each public method forwards its arguments unchanged, logs any exception
 * with a message of its own and rethrows it, so callers see the same failures as the data layer.
 * The data access object and the static logger are the only shared state, and no call order is
 * required. Only AddValidateSubmission reshapes a result, turning the insert's integer into a
 * bool.
 */
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using log4net;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Dossier.Logic
{
    /// <summary>
    /// Thin wrapper over validation-record data access that logs failures and then rethrows them.
    /// </summary>
    public class ValidateSubmissionBusiness : BaseBusiness, IValidateSubmissionBusiness
    {
        #region Fields

        /// <summary>
        /// The logger is registered under AdvancedSearchBusiness, so this class's messages appear
        /// under that logger name.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(AdvancedSearchBusiness));

        /// <summary>
        /// Set once in the constructor and read-only afterwards; every method goes through it, and
        /// nothing here checks it for null before use.
        /// </summary>
        private readonly IValidateSubmissionDBAccess _dbAccess = null;

        #endregion

        #region Constructors

        /// <summary>
        /// The user only goes to BaseBusiness; this class does not read it itself.
        /// </summary>
        public ValidateSubmissionBusiness(IValidateSubmissionDBAccess dbAccess, TrsVwrUser user)
            : base(user)
        {
            _dbAccess = dbAccess;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The id list is handed over as is, so how a null or empty list behaves depends entirely
        /// on the data access.
        /// </summary>
        public List<ValidateSubmission> GetLatestValidateBySubmissionIds(List<int> submissionIds)
        {
            try
            {
                return _dbAccess.GetLatestValidateBySubmissionIds(submissionIds);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get latest validate by submissionIds", ex);
                throw ex;
            }
        }

        /// <summary>
        /// The dossier key goes to the data access unchanged, and the returned list reaches the
        /// caller as is.
        /// </summary>
        public List<ValidateSubmission> GetValidateSubmissionsByDossierKey(long dossierKey)
        {
            try
            {
                return _dbAccess.GetValidateSubmissionsByDossierKey(dossierKey);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get validate submission list by dossier key", ex);
                throw ex;
            }
        }

        public List<ValidateSubmission> GetValidateSubmissionsBySubmissionKey(long submissionKey)
        {
            try
            {
                return _dbAccess.GetValidateSubmissionsBySubmissionKey(submissionKey);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get validate submission list by submission key", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Whatever the data access returns for the key comes back unchanged; this method adds no
        /// lookup rules of its own.
        /// </summary>
        public ValidateSubmission GetValidateSubmissionByValidationKey(long validationKey)
        {
            try
            {
                return _dbAccess.GetValidateSubmissionByValidationKey(validationKey);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get validate submission by validation key", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Because exceptions are rethrown rather than caught into a value, a failed check never
        /// shows up as false.
        /// </summary>
        public bool IsTortenexNonHierarchyRepository(long dossierKey)
        {
            try
            {
                return _dbAccess.IsTortenexNonHierarchyRepository(dossierKey);
            }
            catch (Exception ex)
            {
                // The log message says "add" even though this is a repository-type check; search
                // the logs accordingly.
                _log.Error("Failed to add validate submission", ex);
                throw ex;
            }
        }

        public bool AddValidateSubmission(ValidateSubmission model)
        {
            try
            {
                int result = _dbAccess.InsertValidateSubmission(model);
                // Any insert result of zero or above counts as success; only a negative result
                // returns false.
                return result > -1;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to add validate submission", ex);
                // "throw ex" here and in the other methods resets the stack trace; the log entry
                // keeps the original.
                throw ex;
            }
        }

        /// <summary>
        /// Unlike AddValidateSubmission, the bool comes straight from the data access with no
        /// conversion, so its meaning is set there.
        /// </summary>
        public bool UpdateValidationStatus(long validationKey, string validationStatus)
        {
            try
            {
                return _dbAccess.UpdateValidationStatus(validationKey, validationStatus);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to update validation status", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Nothing is returned, so an exception is the only sign that the delete failed.
        /// </summary>
        public void DeleteValidateSubmission(long id)
        {
            try
            {
                _dbAccess.DeleteValidateSubmission(id);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to delete validate submission", ex);
                throw ex;
            }
        }

        #endregion
    }
}
