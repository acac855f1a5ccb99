/*
 * Password validator built from PasswordSettings that adds a length rule and an alphanumeric rule
 * to the Validations rule list. Validate, from the base class, runs them and fills
 * ValidationErrors.
 */
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Interface;
using VELTATIA.TRS.Viewer.Administration.Logic.Security;
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Administration.Logic
{
    /// <summary>
    /// PasswordValidationBusiness
    /// </summary>
    public class PasswordValidationBusiness : Validations, IPasswordValidationBusiness
    {
        /// <summary>
        /// GetValidationErrors
        /// </summary>
        /// <returns></returns>
        public List<string> GetValidationErrors()
        {
            return ValidationErrors;
        }
        /// <summary>
        /// AddValidationErrors
        /// </summary>
        /// <param name="error"></param>
        public void AddValidationErrors(string error)
        {
            // Errors added here are lost on the next Validate call, which clears the list before
            // running the rules.
            ValidationErrors.Add(error);
        }
        /// <summary>
        /// PasswordValidationBusiness
        /// </summary>
        /// <param name="objectName"></param>
        /// <param name="valueType"></param>
        /// <param name="passwordSettings"></param>
        public PasswordValidationBusiness(string objectName, string valueType, PasswordSettings passwordSettings)
        {
            // The second argument, valueType, becomes each rule's ObjectValue and is the string
            // being checked. Rules run, and report errors, in the order they are added here.
            AddRule(new LengthValidator(objectName, valueType, passwordSettings.MinimumPassword, passwordSettings.MaximumPassword));
            AddRule(new ValidateAlphaNumeric(objectName, valueType, passwordSettings.CombineAlphaNum));
        }
    }
}
