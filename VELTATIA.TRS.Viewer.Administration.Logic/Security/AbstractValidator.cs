/*
 * Base class for named validation rules. Each rule keeps the value it checks (ObjectValue) and its
 * error message, and subclasses decide pass or fail in Validate. Validations calls Validate with
 * the rule's own ObjectValue.
 */
namespace VELTATIA.TRS.Viewer.Administration.Logic.Security
{
    /// <summary>
    /// AbstractValidator
    /// </summary>
    public abstract class AbstractValidator
    {
        #region Public member vars

        public string ErrorMessage { get; set; }
        public string ObjectName { get; set; }
        /// <summary>
        /// The string Validations hands to Validate. A null or empty value makes Validations skip
        /// the rule.
        /// </summary>
        public string ObjectValue { get; set; }

        #endregion

        /// <summary>
        /// Abstract function for validation.
        /// Subclasses should override this function based on specific requirement.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public abstract bool Validate(string value);


        public AbstractValidator(string objectName, string objectValue)
        {
            ObjectName = objectName;
            ObjectValue = objectValue;
            // A rule named "Password" gets the message "Password is not valid" unless a subclass
            // or the other constructor replaces it.
            ErrorMessage = objectName + " is not valid"; // Default value
        }

        /// <summary>
        /// The chained constructor sets all three properties first, and this body then replaces the
        /// default message with the given one.
        /// </summary>
        public AbstractValidator(string objectName, string objectValue, string errorMessage) : this(objectName, objectValue)
        {
            ObjectValue = objectValue;
            ObjectName = objectName;
            ErrorMessage = errorMessage;
        }
    }
}
