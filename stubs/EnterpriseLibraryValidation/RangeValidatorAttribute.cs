// Stand-in for Enterprise Library Validation (Microsoft.Practices.EnterpriseLibrary.Validation), which is
// not served here. The viewer entities only carry its validator attributes as declarations; nothing in
// the program runs a validation, so the attributes hold their settings and validate nothing.
namespace Microsoft.Practices.EnterpriseLibrary.Validation.Validators
{
    public sealed class RangeValidatorAttribute : ValueValidatorAttribute
    {
        public RangeValidatorAttribute(int lowerBound, RangeBoundaryType lowerBoundType, int upperBound, RangeBoundaryType upperBoundType)
        {
            LowerBound = lowerBound;
            LowerBoundType = lowerBoundType;
            UpperBound = upperBound;
            UpperBoundType = upperBoundType;
        }

        public int LowerBound { get; }

        public RangeBoundaryType LowerBoundType { get; }

        public int UpperBound { get; }

        public RangeBoundaryType UpperBoundType { get; }
    }
}
