namespace VELTATIA.TRS.Common.Validation.Package.Interface
{
    /// <summary>
    /// A validation rule exported to the validation locator; its metadata says where it applies.
    /// </summary>
    public interface IValidation
    {
    }
}
