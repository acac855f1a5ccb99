namespace VELTATIA.TRS.eCTD.Validation.Core.Interface
{
    /// <summary>
    /// What a validation rule checks.
    /// </summary>
    public enum ValidationType
    {
        Package
    }
}
