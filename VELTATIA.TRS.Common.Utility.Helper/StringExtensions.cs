/*
 * Extension-method wrappers that forward each call unchanged to StringHelper.
 */
namespace VELTATIA.TRS.Common.Utility.Helper
{
    /// <summary>
    /// The string checks of <see cref="StringHelper"/> as extension methods.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// As an extension method, this can be invoked on a null string reference; the value goes
        /// straight to StringHelper.
        /// </summary>
        public static bool IsNullOrEmpty(this string value, bool ignoreWhiteSpace = false)
        {
            return StringHelper.IsNullOrEmpty(value, ignoreWhiteSpace);
        }

        /// <param name="tryTrim">Same as ignoreWhiteSpace: non-null strings are trimmed before comparing.</param>
        public static bool Equals(this string strA, string strB, bool ignoreCase = false, bool ignoreNull = false, bool ignoreWhiteSpace = false, bool tryTrim = false)
        {
            // A plain a.Equals(b) binds to the instance string.Equals, not to this method, because
            // instance methods win over extensions. This overload is reached only when an extra
            // argument is passed.
            return StringHelper.Equals(strA, strB, ignoreCase, ignoreNull, ignoreWhiteSpace || tryTrim);
        }

        public static bool IsBase64String(this string value)
        {
            return StringHelper.IsBase64String(value);
        }

        public static bool FastEndsWith(this string source, string sub, bool ignoreCase)
    {
        return StringHelper.FastEndsWith(source, sub, ignoreCase);
    }

    public static bool StringContain(this string value, string search)
        {
            return StringHelper.StringContain(value, search);
        }
    }
}
