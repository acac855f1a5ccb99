using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.Viewer.Utilities
{
    /// <summary>
    /// Text helpers of the viewer: the dossier, sequence and module an eCTD path names
    /// ("...\dossier\0003\m2\..."), and display-text clean-up.
    /// </summary>
    public static class StringHelper
    {
        private static readonly Regex DossierPattern = new Regex(@"\\(?<dossier>[^\\]+)\\(?<sequence>\d{4})(?=\\|$)(?:\\(?<module>m[1-5])(?=\\|$))?", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex SequencePattern = new Regex(@"(?:^|\\)(?<sequence>\d{4})(?=\\|$)(?:\\(?<module>m[1-5])(?=\\|$))?", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex ModulePattern = new Regex(@"(?:^|\\)(?<module>m[1-5])(?=\\|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex Tags = new Regex("<[^>]*>", RegexOptions.Compiled);

        /// <summary>
        /// The dossier folder and the four-digit sequence folder under it (and the module folder
        /// under that, when present), taken from the pair nearest the root, so a four-digit folder
        /// deep inside a module does not count. Success is false when the path names no dossier
        /// before a sequence.
        /// </summary>
        public static ParseDossierInformation ParseDossierInformation(string path, bool isEctd4)
        {
            var match = FirstMatch(DossierPattern, path);
            return match == null
                ? new ParseDossierInformation { Success = false }
                : new ParseDossierInformation
                {
                    Success = true,
                    DossierName = match.Groups["dossier"].Value,
                    Sequence = match.Groups["sequence"].Value,
                    Module = match.Groups["module"].Value.ToLowerInvariant()
                };
        }

        /// <summary>The four-digit sequence folder a (relative) path names, with its module folder when present.</summary>
        public static ParseDossierInformation ParseSequenceInformation(string path, bool isEctd4)
        {
            var match = FirstMatch(SequencePattern, path);
            return match == null
                ? new ParseDossierInformation { Success = false }
                : new ParseDossierInformation
                {
                    Success = true,
                    Sequence = match.Groups["sequence"].Value,
                    Module = match.Groups["module"].Value.ToLowerInvariant()
                };
        }

        /// <summary>The CTD module folder ("m1" to "m5", lower case) a path goes through.</summary>
        public static ParseDossierInformation ParseModuleInformation(string path)
        {
            var match = FirstMatch(ModulePattern, path);
            return match == null
                ? new ParseDossierInformation { Success = false }
                : new ParseDossierInformation { Success = true, Module = match.Groups["module"].Value.ToLowerInvariant() };
        }

        /// <summary>"eCTD" gives "Ectd": the first letter upper case, the rest lower case.</summary>
        public static string ToSentenceCase(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return char.ToUpper(value[0], CultureInfo.InvariantCulture) + value.Substring(1).ToLower(CultureInfo.InvariantCulture);
        }

        /// <summary>The text of an HTML or XML fragment: tags removed, entities decoded.</summary>
        public static string GetInnerText(string value)
        {
            return value == null ? string.Empty : WebUtility.HtmlDecode(Tags.Replace(value, string.Empty));
        }

        /// <summary>The part of fullPath below basePath.</summary>
        public static string GetRelativePath(string fullPath, string basePath)
        {
            if (string.IsNullOrEmpty(basePath))
            {
                return fullPath;
            }
            if (fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                return fullPath.Substring(basePath.Length).TrimStart('\\', '/');
            }
            return Path.GetRelativePath(basePath, fullPath);
        }

        /// <summary>
        /// A folder path in the form the DMS providers look folders up by: both separators become
        /// the system's, repeated separators after a UNC prefix fold into one, and a trailing
        /// separator goes (a bare root stays).
        /// </summary>
        public static string FormatPathString(this string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            var sep = Path.DirectorySeparatorChar;
            var normalized = path.Replace('\\', sep).Replace('/', sep);
            var prefix = normalized.Length > 1 && normalized[0] == sep && normalized[1] == sep ? new string(sep, 2) : string.Empty;
            var rest = Regex.Replace(normalized.Substring(prefix.Length), Regex.Escape(sep.ToString()) + "{2,}", sep.ToString());
            if (rest.Length > 1) rest = rest.TrimEnd(sep);
            return prefix + rest;
        }

        private static Match FirstMatch(Regex pattern, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            var match = pattern.Match(path.Replace('/', '\\'));
            return match.Success ? match : null;
        }
    }
}
