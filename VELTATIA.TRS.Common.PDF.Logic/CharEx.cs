/*
 * Tests single characters with regular expressions: IsAlphaChar accepts only ASCII letters, and
 * IsAlphaNumericChar also accepts ASCII digits, whitespace and commas.
 */
namespace VELTATIA.TRS.Common.PDF.Logic
{
    public static class CharEx
    {
        public static bool IsAlphaChar(this char ch)
        {
            return System.Text.RegularExpressions.Regex.Matches(ch.ToString(), "[a-zA-Z]").Count == 1;
        }

        public static bool IsAlphaNumericChar(this char ch)
        {
            return System.Text.RegularExpressions.Regex.Matches(ch.ToString(), @"^[a-zA-Z0-9\s,]*$").Count == 1;
        }

    }
}
