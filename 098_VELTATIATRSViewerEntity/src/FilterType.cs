using System;

namespace VELTATIA.TRS.Viewer.Entity
{
    /// <summary>
    /// Filter Type
    /// </summary>
    public enum FilterType
    {
        /// <summary>
        /// Codes are fixed integers from 0 to 17, so new filter kinds should take 18 onward to keep
        /// saved filters readable.
        /// </summary>
        NoFilter = 0,
        Contains = 1,
        DoesNotContain = 2,
        StartsWith = 3,
        EndsWith = 4,
        EqualTo = 5,
        NotEqualTo = 6,
        GreaterThan = 7,
        LessThan = 8,
        GreaterThanOrEqualTo = 9,
        LessThanOrEqualTo = 10,
        Between = 11,
        NotBetween = 12,
        IsEmpty = 13,
        NotIsEmpty = 14,
        IsNull = 15,
        NotIsNull = 16,
        Custom = 17
    }
}
