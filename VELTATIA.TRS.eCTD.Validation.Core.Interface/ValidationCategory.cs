namespace VELTATIA.TRS.eCTD.Validation.Core.Interface
{
    /// <summary>
    /// Category of a validation rule; All runs in every category.
    /// </summary>
    public enum ValidationCategory
    {
        All
    }
}
