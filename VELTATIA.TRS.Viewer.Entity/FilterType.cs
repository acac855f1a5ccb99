/*
 * Maps filter names to integer codes from 0 to 44. Some names are aliases of earlier codes, while
 * near-synonyms such as Contains and Contain keep separate codes.
 */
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
        Custom = 17,
        After = 18,
        Attribute = 19,
        Before = 20,
        /// <summary>
        /// Contain (21) is a separate code from Contains (1), so code that matches one does not
        /// match the other. No member takes 22.
        /// </summary>
        Contain = 21,
        DoesNotContains = 23,
        DoesNotEqual = 24,
        Empty = 25,
        EndWith = 26,
        Equal = 27,
        None = 28,
        NotContain = 29,
        NotEmpty = 30,
        NotEquals = 31,
        NotNull = 32,
        Null = 33,
        OnOrAfter = 34,
        OnOrBefore = 35,
        StartWith = 36,
        Equals = 37,
        ShowAll = 38,
        IsSelected = 39,
        IsNotLike = 40,
        IsEqual = 41,
        IsNotEqual = 42,
        IsEmptyForText = 43,
        IsNotEmptyForText = 44,
        /// <summary>
        /// These four reuse earlier codes, so Enum.ToString on 2 may return DoesNotContain,
        /// DoesnotContain or NotContains. Compare values rather than names.
        /// </summary>
        IsNotEmpty = NotIsEmpty,
        DoesnotContain = DoesNotContain,
        NotContains = DoesNotContain,
        NotEqual = NotEqualTo
    }
}
