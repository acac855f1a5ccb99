using System;

namespace VELTATIA.TRS.Common.Utility.Helper
{
    /// <summary>
    ///     版本号类。
    /// </summary>
    public sealed class VersionNumberHelper
    {
        /// <summary>
        ///     默认的版本号分隔符。
        /// </summary>
        private const string _defaultSeparator = ".";


        /// <summary>
        ///     验证是否为版本号格式的字符串。
        /// </summary>
        /// <param name="version">被验证的字符串。</param>
        /// <returns>若为正确的版本号格式，返回true，否则返回false。</returns>
        /// <remarks>
        /// 格式要求：不为空字符串；以<see cref="_defaultSeparator"/>分隔至少一位数字，如“1.0.31.5”或“1024”；
        /// 使用<see cref="_defaultSeparator"/>分割的每一段都只能包含数字0-9。
        /// </remarks>
        public bool IsVersionNumberFormat(string version)
        {
            return IsVersionNumberFormat(version, _defaultSeparator);
        }

        /// <summary>
        ///     验证是否为版本号格式的字符串。
        /// </summary>
        /// <param name="version">被验证的字符串。</param>
        /// <param name="separator">版本号分隔符。为空时，使用默认的分隔符，为“.”。</param>
        /// <returns>若为正确的版本号格式，返回true，否则返回false。</returns>
        /// <remarks>
        /// 格式要求：不为空字符串；以<see cref="separator"/>分隔至少一位数字，如“1.0.31.5”或“1024”；
        /// 使用<see cref="separator"/>分割的每一段都只能包含数字0-9。
        /// </remarks>
        public bool IsVersionNumberFormat(string version, string separator)
        {
            return IsVersionNumberFormat(version, separator, false);
        }

        /// <summary>
        ///     验证是否为版本号格式的字符串。
        /// </summary>
        /// <param name="version">被验证的字符串。</param>
        /// <param name="separator">版本号分隔符。为空时，使用默认的分隔符，为“.”。</param>
        /// <param name="hexadecimal">是否使用16进制的数字格式，为true时，版本号可是“ABCDEFabcdef0123456789”的组合。</param>
        /// <returns>若为正确的版本号格式，返回true，否则返回false。</returns>
        /// <remarks>
        /// 格式要求：不为空字符串；以<see cref="separator"/>分隔至少一位数字，如“1.0.31.5”或“1024”；
        /// 使用<see cref="separator"/>分割的每一段都只能包含数字
        /// ，若使用16进制，则不仅限于0-9。
        /// </remarks>
        public bool IsVersionNumberFormat(string version, string separator, bool hexadecimal)
        {
            if (StringHelper.IsNullOrEmpty(version, true))
            {
                return false;
            }

            if (StringHelper.IsNullOrEmpty(separator, false))
            {
                separator = _defaultSeparator;
            }


            // Every character of separator is its own delimiter, so "-." splits on either one.
            // Empty segments, as in "1..2" or "1.", contain no characters and pass this check.
            string[] verHead = version.Split(separator.ToCharArray());
            foreach (string v in verHead)
            {
                char[] ver = v.ToCharArray();
                foreach (char n in ver)
                {
                    if (n < '0' || n > '9')
                    {
                        if (hexadecimal)
                        {
                            // Hex letters are accepted in either case.
                            if ((n < 'A' || n > 'F') && (n < 'a' || n > 'f'))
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

            return true;
        }

        /// <summary>
        ///     比较二个数字版本大小。
        /// </summary>
        /// <param name="verA">要比较的第一个版本号。</param>
        /// <param name="verB">要比较的第二个版本号。</param>
        /// <returns>若相同返回0， 若<paramref name="verA"/> 小于<paramref name="verB"/> 返回-1, 若<paramref name="verA"/> 大于<paramref name="verB"/> 返回1。</returns>
        /// <exception cref="FormatException">
        /// <paramref name="verA"/> 格式不正确或<paramref name="verB"/> 格式不正确。
        /// </exception>
        /// <seealso cref="IsVersionNumberFormat(string)"/>
        public int Compare(string verA, string verB)
        {
            return Compare(verA, verB, _defaultSeparator);
        }

        /// <summary>
        ///     按指定分隔符比较二个数字版本大小。
        /// </summary>
        /// <param name="verA">要比较的第一个版本号。</param>
        /// <param name="verB">要比较的第二个版本号。</param>
        /// <param name="separator">版本号分隔符。为空时，使用默认的分隔符，为“.”。</param>
        /// <returns>若相同返回0， 若<paramref name="verA"/> 小于<paramref name="verB"/> 返回-1, 若<paramref name="verA"/> 大于<paramref name="verB"/> 返回1。</returns>
        /// <exception cref="FormatException">
        /// <paramref name="verA"/> 格式不正确或<paramref name="verB"/> 格式不正确。
        /// </exception>
        /// <seealso cref="IsVersionNumberFormat(string)"/>
        public int Compare(string verA, string verB, string separator)
        {
            return Compare(verA, verB, separator, false);
        }

        /// <summary>
        ///     按指定分隔符比较二个数字版本大小。
        /// </summary>
        /// <param name="verA">要比较的第一个版本号。</param>
        /// <param name="verB">要比较的第二个版本号。</param>
        /// <param name="separator">版本号分隔符。为空时，使用默认的分隔符，为“.”。</param>
        /// <param name="hexadecimal">是否使用16进制的数字格式。</param>
        /// <returns>若相同返回0， 若<paramref name="verA"/> 小于<paramref name="verB"/> 返回-1, 若<paramref name="verA"/> 大于<paramref name="verB"/> 返回1。</returns>
        /// <exception cref="FormatException">
        /// <paramref name="verA"/> 格式不正确或<paramref name="verB"/> 格式不正确。
        /// </exception>
        /// <seealso cref="IsVersionNumberFormat(string)"/>
        public int Compare(string verA, string verB, string separator, bool hexadecimal)
        {
            // Both inputs are checked with the caller's separator and mode before any segment is
            // parsed.
            if (!IsVersionNumberFormat(verA, separator, hexadecimal) || !IsVersionNumberFormat(verB, separator, hexadecimal))
            {
                throw new FormatException("Can't compare non-numeric version numbers. Use string.Compare() instead. verA ='" + verA + "', verB = '" + verB + "'. ");
            }

            // The default is reapplied here because the substitution inside IsVersionNumberFormat
            // does not change this method's separator.
            if (StringHelper.IsNullOrEmpty(separator, false))
            {
                separator = _defaultSeparator;
            }

            int digitalFormat = hexadecimal ? 16 : 10;

            string[] verHeadA = verA.Split(separator.ToCharArray());
            string[] verHeadB = verB.Split(separator.ToCharArray());

            // Segments are compared as numbers over the shared length, so 1.10 > 1.9 and 1.01
            // equals 1.1.
            int len = Math.Min(verHeadA.Length, verHeadB.Length);

            for (int i = 0; i < len; i++)
            {
                int vra, vrb;
                try
                {
                    vra = Convert.ToInt32(verHeadA[i], digitalFormat);
                    vrb = Convert.ToInt32(verHeadB[i], digitalFormat);
                }
                catch
                {
                    // Empty segments and decimal values beyond the Int32 range pass the format
                    // check but fail conversion, so they also end up as FormatException.
                    throw new FormatException("Can't compare non-numeric version numbers. Use string.Compare() instead. verA ='" + verA + "', verB = '" + verB + "'. ");
                }

                if (vra < vrb)
                {
                    return -1;
                }
                else
                    if (vra > vrb)
                    {
                        return 1;
                    }
            }


            // When all shared segments are equal, the version with more segments is greater, so
            // 1.0 < 1.0.0.
            if (verHeadA.Length < verHeadB.Length)
            {
                return -1;
            }
            else
                if (verHeadA.Length > verHeadB.Length)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
        }
    }
}
