/*
 * Declares string checks for alphanumeric, alphabetic, numeric and email format content, plus
 * detection and removal of invalid path characters.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IStringFormatValidator
    {
        bool IsAlphaNumeric(string s, bool allowAllSeparatorChars);
        /// <summary>
        /// The params char[] overloads take extra characters as a variable list, so a call may pass
        /// none.
        /// </summary>
        bool IsAlphaNumeric(string s, bool allowWhitspace,params char[] paramChar);
        bool IsAlphaNumeric(string s, params char[] paramChar);
        bool IsValidEmailFormatting(string s);
        bool IsNumeric(string s, bool allowNegative);
        /// <summary>
        /// This IsNumeric overload adds an allowZero flag after allowNegative.
        /// </summary>
        bool IsNumeric(string s, bool allowNegative, bool allowZero);
        bool IsNumeric(string s, params char[] paramChar);
        bool IsAlpha(string s);
        bool IsAlpha(string s, params char[] paramChar);
        bool DoesPathHaveInvalidPathChars(string path);
        string RemoveInvalidPathChars(string path);
    }
}
