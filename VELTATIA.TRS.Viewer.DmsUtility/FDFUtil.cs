/*
 * Extracts field values from dictionary-style text using regular expressions. Three forms are
 * handled: "/Name(text)" for escaped text, "/Name/Value" for name values, and "/Name(D:...)" for
 * dates. Each public getter names one field and calls one of the three parsers. A missing field
 * yields an empty string, or the default DateTime for dates, rather than an error.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    /// <summary>
    /// Common Format Utilities. Formatted field support queries such as Contents, VELVOVO:USERNAME, Type, Subtype, and CreationData.
    /// </summary>
    public static class FDFUtil
    {
        #region Common Format Utilities
        
        /// <summary>
        /// /Contents
        /// </summary>
        public static string GetContents(string input)
        {
            return GetText("Contents", input);
        }

        /// <summary>
        /// /CreationDate
        /// </summary>
        public static DateTime GetCreationDate(string input)
        {
            DateTime dateTime = new DateTime();
            // The success flag is ignored, so an absent or unparsable date returns the default
            // DateTime value.
            bool success = GetDateTime("CreationDate", input, out dateTime);
            return dateTime;
        }

        /// <summary>
        /// /VELVOVO:USERNAME
        /// </summary>
        public static string GetUserName(string input)
        {
            return GetText("VELVOVO:USERNAME", input);
        }

        /// <summary>
        /// /VELVOVO:CREATEDBY
        /// </summary>
        public static string GetAuthorName(string input)
        {
            return GetText("VELVOVO:CREATEDBY", input);
        }
        
        /// <summary>
        /// /Type
        /// </summary>
        public static string GetType(string input)
        {
            return GetValue("Type", input);
        }

        /// <summary>
        /// /Subtype
        /// </summary>
        public static string GetSubtype(string input)
        {
            return GetValue("Subtype", input);
        }
        
        /// <summary>
        /// Determines if the file contains the Contents element.
        /// </summary>
        /// <returns>True if the file contains contents.</returns>
        public static bool HasContents(string input)
        {
            // A Contents field that is present but empty counts as absent.
            return !string.IsNullOrEmpty(GetContents(input));
        }
        
        public static string GetText(string fieldName, string input)
        {
            // Text Data Type
            // (text in ( ))
            string result = string.Empty;

            // The lookbehind requires "/Field(" and the lookahead requires the closing ")", so
            // only the text between them is matched. IgnorePatternWhitespace drops the spaces in
            // the pattern. The text part accepts backslash escapes, so "/Contents(a \(b\))" yields
            // "a \(b\)", which Regex.Unescape turns into "a (b)". fieldName goes into the pattern
            // unescaped.
            const string pattern = @"(?<= /{0}\( ) {1} (?= \) )";
            const string Text = @"[^\\]*? (?: \\ . [^\\]*? )*?";

            try
            {
                string regex = string.Format(pattern, fieldName, Text);
                Match match = Regex.Match(input, regex, RegexOptions.IgnorePatternWhitespace);

                if (match.Success)
                {
                    result = Regex.Unescape(match.Value);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        public static string GetValue(string fieldName, string input)
        {
            string result = string.Empty;

            // pattern1 captures the word after "/Field/" into a group named after the field.
            // pattern2 consumes whole "/Contents(...)" and "/RC(...)" texts, so a "/Type/..."
            // inside them is swallowed and never counted. Only matches in which the named group
            // took part are accepted: "/Type/Annot /Subtype/Text" with "Subtype" gives "Text".
            const string pattern1 = @"(?<= /{0}/ ) (?'{0}' \w+) (?=[/\s] | $)";
            const string pattern2 = @"/(?:Contents|RC) \( ([^\\]*? (?: \\ . [^\\]*? )*?) \)";

            try
            {
                string format = string.Format(pattern1, fieldName);
                string pattern = string.Format("{0} | {1}", format, pattern2);

                MatchCollection matches = Regex.Matches(input, pattern, RegexOptions.IgnorePatternWhitespace);

                foreach (Match match in matches)
                {
                    if (match.Groups[fieldName].Success)
                    {
                        result = Regex.Unescape(match.Value);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        public static bool GetDateTime(string fieldName, string input, out DateTime dateTime)
        {
            // 'Date' Data Type
            // (D: yyyyMMddHHmmsszzz).  

            bool result = false;
            dateTime = new DateTime();
            // Only digits, apostrophes, plus and minus are accepted, up to a closing "')".
            // Apostrophes in an offset such as "+05'00" become colons, so the zzz specifier can
            // parse "+05:00".
            const string format = @"(?<= /{0}\(D: ) [0-9'+-]+ (?= '\) )";

            try
            {
                string pattern = string.Format(format, fieldName);
                Match match = Regex.Match(input, pattern, RegexOptions.IgnorePatternWhitespace);

                if (match.Success)
                {
                    result = DateTime.TryParseExact(match.Value.Replace("'", ":"), "yyyyMMddHHmmsszzz", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        #endregion
    }
}
