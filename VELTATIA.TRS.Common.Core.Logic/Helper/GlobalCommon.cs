/*
 * Builds URL-style titles by trimming, cutting to a length, mapping extended characters through a
 * table read from ExtendedCharacters.xml in the application base directory, then lowercasing and
 * hyphenating. It can also return the part of a title after its first hyphen. The table is loaded
 * again on every FormatTitle call. Validation messages come from the resource service of an
 * IServiceHelper factory that Unity injects into ServiceHelper, which must be set before
 * GetValidationString is called.
 */
using VELTATIA.TRS.Common.Win.IO;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Unity;

using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic.Helper
{
    public class GlobalCommon
    {

        [Dependency]
        public Func<IServiceHelper> ServiceHelper { get; set; }

        public string FormatTitle(string title, int maxLength)
        {
            string newTitle = title.Trim();
            // The cut uses the untrimmed title, so whenever it applies, the earlier Trim is
            // discarded.
            if (title.Length > maxLength)
                newTitle = title.Substring(0, maxLength);

            char[] search;
            char[] replacement;
            // Extended characters are mapped before lowercasing, so the table sees the original
            // case; if the file cannot be loaded, this step is skipped.
            if (LoadExtendedChars(out search, out replacement))
            {
                newTitle = ReplaceExtendedChars(newTitle, search, replacement);
            }

            newTitle = newTitle.ToLower();
            Regex regex = new Regex("[^a-z0-9]");
            newTitle = regex.Replace(newTitle, "-");
            return newTitle;
        }

        /// <summary>
        /// Returns the text after the first "-", e.g. "12-abc-d" gives "abc-d", or an empty string
        /// when there is no "-".
        /// </summary>
        public string FormatTitle(string title)
        {
            string newTitle = string.Empty;
            newTitle = title;
            
            if (newTitle.IndexOf('-') == -1)
            {                
                return string.Empty;
            }
            else
            {
                newTitle = title.Remove(0, title.IndexOf('-') + 1);
                return newTitle;
            }
            
        }

        public string ReplaceExtendedChars(string originalString, char[] search, char[] replace)
        {
            StringBuilder builder = new StringBuilder(originalString);
            // Mismatched arrays leave the string unchanged; search and replacement characters are
            // paired by index.
            if (search.Length != replace.Length) return originalString;
            int count = search.Length;
            for (int i = 0; i < count; i++)
            {
                // The check is against the original string, not the builder, so a character
                // produced by an earlier replacement is replaced again only if it also occurred in
                // the input.
                if (originalString.IndexOf(search[i]) >= 0)
                    builder = builder.Replace(search[i], replace[i]);
            }
            return builder.ToString();
        }

        public bool LoadExtendedChars(out char[] searchChar, out char[] replaceChar)
        {
            string xmlFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExtendedCharacters.xml");

            searchChar = null;
            replaceChar = null;

            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the file are not fetched.
            xmlDocument.XmlResolver = null;

            try
            {
                xmlDocument.Load(xmlFile);
            }
            catch
            {
                // Any load failure returns false with both arrays left null.
                return false;
            }

            int numberOfMatches = xmlDocument.SelectSingleNode("/ExtendedCharacters").ChildNodes.Count;
            searchChar = new char[numberOfMatches];
            replaceChar = new char[numberOfMatches];

            int i = 0;
            foreach (XmlNode xmlNode in xmlDocument.SelectSingleNode("/ExtendedCharacters").ChildNodes)
            {
                // Only the first character of each name and replace attribute is used; every child
                // node needs both attributes.
                searchChar[i] = xmlNode.Attributes["name"].Value.ToCharArray()[0];
                replaceChar[i] = xmlNode.Attributes["replace"].Value.ToCharArray()[0];
                i++;
            }
            return true;
        }

        public string GetValidationString(string validationResourceId)
        {
            string validationMessage = String.Empty;
            var rs = ServiceHelper().ResourceService;
            validationMessage = rs.GetString(validationResourceId);
            return validationMessage;
        }
        
    }
}
