namespace VELTATIA.TRS.Common.Validation.Package.Interface
{
    /// <summary>
    /// When a validation rule runs; IndividualPackage runs it for each package on its own.
    /// </summary>
    public enum ValidationCondition
    {
        IndividualPackage
    }
}
