/*
 * Rule that, when switched on, requires a string to mix ASCII letters and digits and to contain
 * nothing else. When switched off, it passes every value.
 */
using System.Text.RegularExpressions;

namespace VELTATIA.TRS.Viewer.Administration.Logic.Security
{
    internal class ValidateAlphaNumeric : AbstractValidator
    {
        private bool _isAlphaNumberic;

        public ValidateAlphaNumeric(string objectName, string objectValue, bool isAlphaNumberic) : base(objectName, objectValue)
        {
            _isAlphaNumberic = isAlphaNumberic;
            ObjectName = objectName;
            ObjectValue = objectValue;
            ErrorMessage = objectName + " must be alpha-numeric";
        }

        public ValidateAlphaNumeric(string objectName, string objectValue, string errorMessage, bool isAlphaNumberic) : this(objectName, objectValue, isAlphaNumberic)
        {
            _isAlphaNumberic = isAlphaNumberic;
            ObjectName = objectName;
            ObjectValue = objectValue;
            ErrorMessage = errorMessage;
        }

        public override bool Validate(string value)
        {
            // With the flag off, every value passes.
            if (_isAlphaNumberic)
            {
                return isAlphaNumeric(value);
            }

            return true;
        }

        private static bool isAlphaNumeric(string value)
        {
            // The pattern needs at least two characters from a-z, A-Z or 0-9, and rejects strings
            // made only of digits or only of letters. So "abc1" passes, while "abcd", "1234" and
            // "ab#1" fail.
            Regex regex = new Regex("(?!^[0-9]*$)(?!^[a-zA-Z]*$)^([a-zA-Z0-9]{2,})$");
            return regex.IsMatch(value);
        }
    }
}
