/*
 * Tests whether a whole string matches a regular expression; null data gives false, and a new
 * Regex is built on each call.
 */
using System;
using System.Text.RegularExpressions;

namespace VELTATIA.TRS.Common.Utility.Helper
{
    /// <summary>
    /// 提供各种数据验证方法。
    /// </summary>
    [Serializable]
    public sealed class Validator
    {
        public Validator()
        { }

        /// <summary>
        /// 验证数据是否匹配正则表达式。
        /// </summary>
        /// <param name="data">要验证的数据。</param>
        /// <param name="expression">正则表达式。</param>
        /// <returns>如果数据匹配正则表达式返回true，否则返回false。</returns>
        public bool  IsValid(string data, string expression)
        {

            if (data == null)
                return false;

            // A null expression makes the Regex constructor throw.
            Regex regex = new Regex(expression);
            Match match = regex.Match(data);

            if (match.Success)
            {
                // Only the first match counts: "a|ab" on "ab" matches "a", whose length 1 is not
                // 2, so the result is false.
                if (match.Index == 0
                 && match.Length == data.Length)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
    
    }
}
