namespace VELTATIA.TRS.Common.Validation.Package.Interface
{
    /// <summary>
    /// Category a validation rule is exported under; All runs with every category.
    /// </summary>
    public enum ValidationCategory
    {
        All
    }
}
