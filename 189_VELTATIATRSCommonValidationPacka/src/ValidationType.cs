namespace VELTATIA.TRS.Common.Validation.Package.Interface
{
    /// <summary>
    /// What a validation rule checks; Package checks the whole submission package.
    /// </summary>
    public enum ValidationType
    {
        Package
    }
}
