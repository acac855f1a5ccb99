/*
 * Extension methods that order nullable DateTime values, treating null as earlier than any date.
 * Two nulls count as neither less nor greater.
 */
using System;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    public static class DateTimeNullableCompare
    {
        /// <summary>
        /// Examples: LessThan(null, d) is true; LessThan(d, null) and LessThan(null, null) are
        /// false.
        /// </summary>
        public static bool LessThan(this DateTime? left,DateTime? right)
        {
            if (left.HasValue && right.HasValue)
            {
                return left.Value < right.Value;
            } 
            else if (left.HasValue && !right.HasValue)
            {
                return false;
            }
            else if (!left.HasValue && right.HasValue)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Mirror of LessThan: GreatThan(d, null) is true, so for any pair at most one of the two
        /// methods returns true.
        /// </summary>
        public static bool GreatThan(this DateTime? left, DateTime? right)
        {
            if (left.HasValue && right.HasValue)
            {
                return left.Value > right.Value;
            }
            else if (left.HasValue && !right.HasValue)
            {
                return true;
            }
            else if (!left.HasValue && right.HasValue)
            {
                return false;
            }
            else
            {
                return false;
            }
        }
    }
}
