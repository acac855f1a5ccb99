namespace VELTATIA.TRS.eCTD.Validation.Core.Interface
{
    /// <summary>
    /// When a validation rule runs.
    /// </summary>
    public enum ValidationCondition
    {
        IndividualPackage
    }
}
