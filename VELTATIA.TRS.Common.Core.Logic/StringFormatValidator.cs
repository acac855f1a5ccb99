using VELTATIA.TRS.Common.Core.Interface;
using System.Text.RegularExpressions;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Validate a string to see if it has the proper formatting
    /// </summary>
    public class StringFormatValidator : IStringFormatValidator
    {
        /// <summary>
        /// Determines whether the string is alpha numeric.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="allowAllSeparatorChars">if set to <c>true</c> all separator chars are allowed.</param>
        public bool IsAlphaNumeric(string s, bool allowAllSeparatorChars)
        {
            // Without separators, only ASCII letters and digits pass. With them, '-', '\', '_' and
            // '/' are allowed too. At least one character is required, so an empty string gives
            // false, and null makes IsMatch throw.
            Regex r;
            if (!allowAllSeparatorChars)
                r = new Regex("^[a-zA-Z0-9]+$", RegexOptions.IgnoreCase); // case insensitive
            else
                r = new Regex("^[\\-\\\\_/a-zA-Z0-9]+$");

            return r.IsMatch(s);
        }

        /// <summary>
        /// Determines whether the string is alpha numeric.
        /// </summary>
        /// <param name="s">T he s.</param>
        /// <param name="allowWhitspace">if set to <c>true</c> [allow whitspace].</param>
        /// <param name="paramChar">The param character.</param>
        public bool IsAlphaNumeric(string s, bool allowWhitspace, params char[] paramChar)
        {
            // A call with only a bool binds to the overload above, so this one runs only when
            // chars follow the bool. Example: ("a b-c", true, '-') builds ^[\s\-a-zA-Z0-9]+$ and
            // matches. \s also admits tabs and line breaks.
            Regex r;
            if (paramChar.Length > 0)
            {
                string sRegEx = @"^[";
                string sCharsVerification = @"a-zA-Z0-9]+$";

                if (allowWhitspace)
                    sRegEx = sRegEx + @"\s";


                foreach (var key in paramChar)
                {
                    // '-' and '\' are escaped so they stay literal inside the class instead of
                    // forming a range or an escape. Other characters go in as they are.
                    var str = key == '-' || key == '\\' || key == '.' ? @"\" + key + "" : key + "";
                    sRegEx = sRegEx + str;
                }
                r = new Regex(sRegEx + sCharsVerification);
            }
            else r = new Regex("^[a-zA-Z0-9]+$");// case sensitive

            return r.IsMatch(s);
        }

        /// <summary>
        /// Determines whether the string is alpha numeric.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="paramChar">The param character.</param>
        public bool IsAlphaNumeric(string s, params char[] paramChar)
        {
            // This matches the overload above without the whitespace option. With no extra chars,
            // only ASCII letters and digits pass.
            Regex r;
            if (paramChar.Length > 0)
            {
                string sRegEx = @"^[";
                string sCharsVerification = @"a-zA-Z0-9]+$";
                foreach (var key in paramChar)
                {
                    var str = key == '-' || key == '\\' || key == '.' ? @"\" + key + "" : key + "";
                    sRegEx = sRegEx + str;
                }
                r = new Regex(sRegEx + sCharsVerification);
            }
            else r = new Regex("^[a-zA-Z0-9]+$");// case sensitive

            return r.IsMatch(s);
        }

        /// <summary>
        /// Determines whether the string has a valid email formatting.
        /// </summary>
        public bool IsValidEmailFormatting(string s)
        {
            // The last domain label must be 2 to 4 letters or 1 to 3 digits. The IPv4 form may sit
            // in square brackets.
            Regex r = new Regex("^([\\w-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([\\w-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$", RegexOptions.IgnoreCase);
            return r.IsMatch(s);
        }

        /// <summary>
        /// Determines whether the string is numeric.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="allowNegative">if set to <c>true</c> [allow negative].</param>
        public bool IsNumeric(string s, bool allowNegative)
        {
            string sPattern = @"^";

            if (allowNegative)
                sPattern += "[-]?";

            sPattern += @"[0-9]+$";
            Regex r = new Regex(sPattern);
            return r.IsMatch(s);
        }

        /// <summary>
        /// Determines whether the is numeric.
        /// </summary>
        /// <param name="s">The string to validate.</param>
        /// <param name="allowNegative">if set to <c>true</c> the string contains a minus symbol (-).</param>
        /// <param name="allowZero">if set to <c>true</c> to allow zero value. Least value will be 1.</param>
        public bool IsNumeric(string s, bool allowNegative, bool allowZero)
        {
            string sPattern = @"^";

            if (allowNegative)
                sPattern += "[-]?";

            sPattern += @"[0-9]+$";
            Regex r = new Regex(sPattern);

            // With allowZero false, only values above zero pass, so negatives fail even when
            // allowNegative is true: "-5" and "00" are false, "007" is true. Digit strings beyond
            // the range of long make ToInt64 throw OverflowException instead of returning false.
            if (allowZero)
                return r.IsMatch(s);
            else
            {
                var match = r.Match(s);
                if (match != null && match.Success && System.Convert.ToInt64(match.Value) > 0)
                    return true;
            }
            return false;

        }

        /// <summary>
        /// Determines whether the string is numeric.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="paramChar">The param character.</param>
        public bool IsNumeric(string s, params char[] paramChar)
        {
            Regex r;
            // Extra chars join the digits in one class, so with '.' both "1.5" and "1.2.3" pass.
            if (paramChar.Length > 0)
            {
                string sRegEx = @"^[";
                string sCharsVerification = @"0-9]+$";
                foreach (var key in paramChar)
                {
                    var str = key == '-' || key == '\\' || key == '.' ? @"\" + key + "" : key + "";
                    sRegEx = sRegEx + str;
                }
                r = new Regex(sRegEx + sCharsVerification);
            }
            else r = new Regex("^[0-9]+$");// case sensitive


            return r.IsMatch(s);
        }

        /// <summary>
        /// Determines whether the string is alpha.
        /// </summary>
        /// <param name="s">The s.</param>
        public bool IsAlpha(string s)
        {
            Regex r = new Regex("^[a-zA-Z]+$", RegexOptions.IgnoreCase); // case insensitive

            return r.IsMatch(s);
        }

        /// <summary>
        /// Determines whether the specified s is alpha.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="paramChar">The param character.</param>
        public bool IsAlpha(string s, params char[] paramChar)
        {
            Regex r;
            if (paramChar.Length > 0)
            {
                string sRegEx = @"^[";
                string sCharsVerification = @"a-zA-Z]+$";
                foreach (var key in paramChar)
                {

                    // '.' is not escaped here, but inside a character class it is literal anyway.
                    var str = key == '-' || key == '\\' ? @"\" + key + "" : key + ""; sRegEx = sRegEx + str;
                }
                r = new Regex(sRegEx + sCharsVerification);
            }
            else r = new Regex("^[a-zA-Z]+$");// case sensitive

            return r.IsMatch(s);
        }

        public readonly char[] InvalidFileSystemCharacters = { '/', '\\', ':', '<', '>', '?', '*', '"', '|' };

        public bool DoesPathHaveInvalidPathChars(string path)
        {

            // The list holds the separators and ':', so this tests a single file or folder name:
            // "C:\a" counts as invalid.
            foreach (var c in InvalidFileSystemCharacters)
            {
                if (path.IndexOf(c) != -1)
                    return true;
            }
            return false;
        }

        public string RemoveInvalidPathChars(string path)
        {
            // Every listed character is removed: "a:b/c" becomes "abc". The result can be empty.
            foreach (var c in InvalidFileSystemCharacters)
            {
                path = path.Replace(c.ToString(), string.Empty);
            }
            return path;
        }
    }
}
