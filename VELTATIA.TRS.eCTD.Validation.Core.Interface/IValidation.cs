namespace VELTATIA.TRS.eCTD.Validation.Core.Interface
{
    /// <summary>
    /// A validation rule. The validation package collects every export of this type and builds
    /// each one up in its own child container; loggers are chosen by it.
    /// </summary>
    public interface IValidation
    {
    }
}
