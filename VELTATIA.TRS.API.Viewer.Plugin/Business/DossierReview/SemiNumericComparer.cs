/*
 * Orders strings so that values parsing as int compare by numeric value and sort after every
 * non-numeric string, while non-numeric strings compare case-insensitively under the invariant
 * culture. For example, "9" comes before "10", and "abc" comes before "5".
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.DossierReview
{
    public class SemiNumericComparer : IComparer<string>
    {
        public static bool IsNumeric(string value)
        {
            // Null, decimal values such as "1.5" and values outside the int range all count as
            // non-numeric.
            return int.TryParse(value, out _);
        }

        public int Compare(string s1, string s2)
        {
            bool isFirstNumeric = IsNumeric(s1);
            bool isSecondNumeric = IsNumeric(s2);
            if (isFirstNumeric && isSecondNumeric)
            {
                int first = Convert.ToInt32(s1);
                int second = Convert.ToInt32(s2);
                if (first > second)
                {
                    return 1;
                }
                if (first < second)
                {
                    return -1;
                }
                return 0;
            }

            if (isFirstNumeric)
            {
                return 1;
            }

            if (isSecondNumeric)
            {
                return -1;
            }

            return string.Compare(s1, s2, true, CultureInfo.InvariantCulture);
        }
    }
}
