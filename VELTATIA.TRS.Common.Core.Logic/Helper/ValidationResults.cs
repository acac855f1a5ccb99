namespace VELTATIA.TRS.Common.Core.Logic.Helper
{
    /// <summary>
    /// Outcome of validating a value against a named rule set.
    /// </summary>
    public class ValidationResults
    {
        public ValidationResults(bool isValid)
        {
            IsValid = isValid;
        }

        public bool IsValid { get; }
    }
}
