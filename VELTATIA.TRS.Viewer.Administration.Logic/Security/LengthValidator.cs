/*
 * Rule that passes when a string's length lies within an inclusive minimum-to-maximum range, with
 * a message built from the bounds.
 */
namespace VELTATIA.TRS.Viewer.Administration.Logic.Security
{
    internal class LengthValidator : AbstractValidator
    {
        private int _min;
        private int _max;

        public LengthValidator(string objectName, string objectValue, int min, int max) : base(objectName, objectValue)
        {
            _min = min;
            _max = max;
            ObjectName = objectName;
            ObjectValue = objectValue;
            // With "Password", 8 and 20, the message reads "Password must be between 8 and 20
            // characters long."
            ErrorMessage = objectName + " must be between " + _min.ToString() + " and " + _max.ToString() + " characters long.";
        }

        public LengthValidator(string objectName, string objectValue, string errorMessage, int min, int max) : this(objectName, objectValue, min, max)
        {
            ObjectName = objectName;
            ErrorMessage = errorMessage;
            ObjectValue = objectValue;
        }

        public override bool Validate(string value)
        {
            // Both bounds are inclusive: with 8 and 20, lengths 8 and 20 pass while 7 and 21 fail.
            // Called through Validations, the value is never null or empty.
            int length = value.Length;
            return (length >= _min && length <= _max);
        }
    }
}
