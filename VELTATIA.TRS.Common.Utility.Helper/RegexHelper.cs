/*
 * Turns a shell-style wildcard pattern into a regular expression string. '*' becomes ".*", '?'
 * becomes ".", and the listed regex metacharacters are escaped so they match literally.
 */
using System.Text;


namespace VELTATIA.TRS.Common.Utility.Helper
{
    /// <summary>
    /// Helper class about Regex
    /// </summary>
    public class RegexHelper
    {
        /// <summary>
        /// get the Regex from the wild card pattern
        /// </summary>
        /// <param name="wildCardPattern"></param>
        /// <returns></returns>
        public static string GetRegexFromWildcard(string wildCardPattern)
        {
            
            StringBuilder sb = new StringBuilder();
            // The leading ^ and the $ appended after the loop make the whole input match, e.g.
            // "*.txt" gives "^.*\.txt$".
            sb.Append("^");
            foreach (var c in wildCardPattern)
            {
                switch (c)
                {
                    case '*':
                        sb.Append(".*");
                        break;
                    case '?':
                        sb.Append(".");
                        break;
                    case '^':
                    case '.':
                    case '(':
                    case ')':
                    case '{':
                    case '}':
                    case '+':
                    case '-':
                    case '[':
                    case ']':
                    case '|':
                    case '#':
                    case '$':
                    case '\\':
                    case ',':
                        // Each listed character gets a backslash prefix; unlisted characters, such
                        // as a space, pass through unchanged.
                        sb.Append('\\').Append(c);
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            sb.Append("$");
            return sb.ToString();
        }
    }
}
