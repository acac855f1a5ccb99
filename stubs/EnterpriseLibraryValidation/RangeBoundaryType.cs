// Stand-in for Enterprise Library Validation (Microsoft.Practices.EnterpriseLibrary.Validation), which is
// not served here. The viewer entities only carry its validator attributes as declarations; nothing in
// the program runs a validation, so the attributes hold their settings and validate nothing.
namespace Microsoft.Practices.EnterpriseLibrary.Validation.Validators
{
    public enum RangeBoundaryType
    {
        Ignore,
        Inclusive,
        Exclusive
    }
}
