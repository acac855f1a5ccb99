/*
 * Turns document titles into lowercase, hyphen-separated file names capped at a maximum length.
 * Most overloads repeat one pipeline: lowercase the title, replace every character outside a-z and
 * 0-9 with "-", put back the last dot when an extension is expected, then trim so the extension
 * survives. Later overloads add a per-extension length limit from a ConfigCollection, can keep
 * underscores for those extensions, and can skip lowercasing and replacement; the last one also
 * reports whether trimming happened and which limit applied. RemoveInvalidFileNameChars stands
 * apart and only deletes characters the file system rejects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.Common.Configuration.Interface;
using log4net;
using System.Reflection;

namespace VELTATIA.TRS.Common.Core.Logic.Helper
{
    public class DmsDocumentHelper
    {
        private readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Matches every character that is not a lowercase ASCII letter or digit. Callers lowercase
        /// first, so upper-case ASCII survives, while non-ASCII letters still become "-".
        /// </summary>
        private static System.Text.RegularExpressions.Regex _regex = new System.Text.RegularExpressions.Regex("[^a-z0-9]");
        /// <summary>
        /// Same as _regex but lets "_" through, for when underscores are to be kept.
        /// </summary>
        private static System.Text.RegularExpressions.Regex _regex1 = new System.Text.RegularExpressions.Regex("[^a-z0-9_]");

        public string FormatTitle(string title, int maxLength, bool hasExtension)
        {
            // remove bad URL chars
            string newTitle = title.ToLower();
            // The dot's index is taken before replacement because the regex turns the dot into "-"
            // as well; the index is used afterwards to put it back.
            int extensionIndex = newTitle.LastIndexOf(".");
            newTitle = _regex.Replace(newTitle, "-");
            string ext = string.Empty;
            if (hasExtension && extensionIndex > -1)
            {
                // For "My Report.PDF", lowering and replacing gives "my-report-pdf", and the dot
                // at index 9 is restored to give "my-report.pdf".
                newTitle = newTitle.Substring(0, extensionIndex) + "." + newTitle.Substring(extensionIndex + 1);
                // The extension includes the dot, e.g. ".pdf", so its length counts the dot.
                ext = title.Substring(extensionIndex);
            }
         
            // title is too long, trim, but make sure to keep the extension (as appropriate)
            try 
                {   
                    if (newTitle.Length > maxLength)
                    {
                        if (hasExtension)
                        {
                            // Without a dot the extension is assumed to be 4 characters long.
                            int extLength = (ext.Length > 0 ? ext.Length : 4);
                            // Continuing the example with maxLength 8: 13 > 8 and ".PDF" has 4
                            // characters, so "my-r" is kept and the original-case extension
                            // appended, giving "my-r.PDF". With no dot in the title the append
                            // throws, is caught below, and the cut title comes back without an
                            // extension; a maxLength below the extension length throws before any
                            // cut, leaving the title untrimmed.
                            newTitle = newTitle.Substring(0, maxLength - extLength);
                            newTitle += title.Substring(title.LastIndexOf("."));
                        }
                        else
                        {
                            newTitle = newTitle.Substring(0, maxLength);
                        }
                    }
                }
            catch (Exception e) 
                { 
                    _log.Error("FormatTitle3:hasExtension", e);
                }
            
            // The appended extension comes from the unlowered title, so this final ToLower is what
            // makes the whole result lowercase, e.g. "my-r.pdf".
            return newTitle.ToLower();
        }

        /// <summary>
        /// Same pipeline as the three-argument FormatTitle, except that isBypassICHNamingCheck
        /// skips the character replacement, leaving only lowercasing and length trimming.
        /// </summary>
        public string FormatTitleForAutoBuildingSubmission(string title, int maxLength, bool hasExtension, bool isBypassICHNamingCheck)
        {
            // remove bad URL chars
            string newTitle = title.ToLower();
            int extensionIndex = newTitle.LastIndexOf(".");
            if (!isBypassICHNamingCheck)
            {
                newTitle = _regex.Replace(newTitle, "-");
            }
            string ext = string.Empty;
            if (hasExtension && extensionIndex > -1)
            {
                newTitle = newTitle.Substring(0, extensionIndex) + "." + newTitle.Substring(extensionIndex + 1);
                // Path.GetExtension also includes the dot; it yields an empty string when the
                // title ends in a dot, and then the 4-character default applies.
                ext = Path.GetExtension(title ?? string.Empty);
            }

            // title is too long, trim, but make sure to keep the extension (as appropriate)
            try
            {
                if (newTitle.Length > maxLength)
                {
                    if (hasExtension)
                    {
                        int extLength = (ext.Length > 0 ? ext.Length : 4);
                        newTitle = newTitle.Substring(0, maxLength - extLength);
                        newTitle += title.Substring(title.LastIndexOf("."));
                    }
                    else
                    {
                        newTitle = newTitle.Substring(0, maxLength);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("FormatTitle3:hasExtension", e);
            }

            return newTitle.ToLower();
        }

        /// <summary>
        /// As the three-argument form, but with ignoreUnderscores the underscores of the title are
        /// kept rather than turned into "-".
        /// </summary>
        public string FormatTitle(string title, int maxLength, bool hasExtension, bool ignoreUnderscores)
        {
            if (!ignoreUnderscores)
                return FormatTitle(title, maxLength, hasExtension);
            // Unlike the other overloads, the extension is sanitized along with the rest of the
            // title, and the cut below shortens only the base name so that base plus extension
            // fits maxLength.
            string newTitle = _regex1.Replace(title.ToLower(), "-");
            int extensionIndex = title.LastIndexOf(".");
            string ext = string.Empty;
            if (hasExtension && extensionIndex > -1)
            {
                ext = "." + newTitle.Substring(extensionIndex + 1);
                newTitle = newTitle.Substring(0, extensionIndex);
            }
            if (newTitle.Length + ext.Length > maxLength)
                newTitle = newTitle.Substring(0, Math.Max(0, maxLength - ext.Length));
            return newTitle + ext;
        }

        /// <summary>
        /// Adds a per-extension length limit: when configs is given, the entry whose ValueName
        /// equals the title's extension replaces maxLength and allows underscores to be kept.
        /// </summary>
        public string FormatTitle(string title, int maxLength, bool hasExtension, bool ignoreUnderscores, ConfigCollection configs)
        {
            // remove bad URL chars
            string newTitle = title.ToLower();
            int extensionIndex = newTitle.LastIndexOf(".");
            bool useUnderscore = false;
            string ext = string.Empty;
            // ext is taken from the original title even when hasExtension is false, because it
            // drives the config lookup.
            if (extensionIndex != -1)
                ext = title.Substring(extensionIndex);
            if (configs != null)
            {
                // These two defaults are added to the caller's collection itself on every call.
                // Since the loop stops at the first match, an entry for the same extension already
                // in configs wins over them.
                configs.Add(new Config { ValueName = ".xpt", StringValue = "64" });
                configs.Add(new Config { ValueName = ".sas", StringValue = "64" });
                foreach (IConfig config in configs)
                {
                    // Ordinal, case-sensitive comparison against the original-case extension, so
                    // ".XPT" does not match ".xpt".
                    if (config.ValueName == ext)
                    {
                        // A non-numeric StringValue throws here, outside the try below, so the
                        // exception reaches the caller.
                        maxLength = Convert.ToInt32(config.StringValue);
                        useUnderscore = true;
                        break;
                    }
                }
            }
            // Underscores survive only when the caller asks for it and the extension matched a
            // config. For example, "Data_Set.xpt" with ignoreUnderscores true becomes
            // "data_set-xpt", then "data_set.xpt" under a limit of 64.
            var regex = ignoreUnderscores && useUnderscore ? _regex1 : _regex;
            newTitle = regex.Replace(newTitle, "-");
            if (hasExtension && extensionIndex > -1)
                newTitle = newTitle.Substring(0, extensionIndex) + "." + newTitle.Substring(extensionIndex + 1);

            // title is too long, trim, but make sure to keep the extension (as appropriate)
            try
            {
                if (newTitle.Length > maxLength)
                {
                    if (hasExtension)
                    {
                        int extLength = (ext.Length > 0 ? ext.Length : 4);
                        newTitle = newTitle.Substring(0, maxLength - extLength);
                        newTitle += title.Substring(title.LastIndexOf("."));
                    }
                    else
                    {
                        newTitle = newTitle.Substring(0, maxLength);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("FormatTitle5:hasExtension", e);
            }
            return newTitle.ToLower();
        }

        /// <summary>
        /// Like the five-argument form, but enableNamingCheck false skips both lowercasing and
        /// character replacement, and the result is returned in whatever case it has rather than
        /// lowered.
        /// </summary>
        public string FormatTitle(string title, int maxLength, bool hasExtension, bool ignoreUnderscores, ConfigCollection configs, bool enableNamingCheck)
        {
            string newTitle;

            if (enableNamingCheck)
            {
                newTitle = title.ToLower();
            }
            else
            {
                newTitle = title;
            }
            int extensionIndex = newTitle.LastIndexOf(".");
            bool useUnderscore = false;
            string ext = string.Empty;
            if (extensionIndex != -1)
                ext = title.Substring(extensionIndex);

            if (configs != null)
            {
                configs.Add(new Config { ValueName = ".xpt", StringValue = "64" });
                configs.Add(new Config { ValueName = ".sas", StringValue = "64" });
                foreach (IConfig config in configs)
                {
                    if (config.ValueName == ext)
                    {
                        maxLength = Convert.ToInt32(config.StringValue);
                        useUnderscore = true;
                        break;
                    }
                }
            }

            if (enableNamingCheck)
            {
                // Builds a fresh Regex with the same patterns as _regex1 and _regex.
                var regexCheck = ignoreUnderscores && useUnderscore ? new System.Text.RegularExpressions.Regex("[^a-z0-9_]") : new System.Text.RegularExpressions.Regex("[^a-z0-9]");
                newTitle = regexCheck.Replace(newTitle, "-");
            }

            if (hasExtension && extensionIndex > -1)
                newTitle = newTitle.Substring(0, extensionIndex) + "." + newTitle.Substring(extensionIndex + 1);

            // title is too long, trim, but make sure to keep the extension (as appropriate)
            try
            {
                if (newTitle.Length > maxLength)
                {
                    if (hasExtension)
                    {
                        int extLength = (ext.Length > 0 ? ext.Length : 4);
                        newTitle = newTitle.Substring(0, maxLength - extLength);
                        newTitle += title.Substring(title.LastIndexOf("."));
                    }
                    else
                    {
                        newTitle = newTitle.Substring(0, maxLength);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("FormatTitle6:hasExtension exception", e);

            }
            return newTitle;
        }

        public string RemoveInvalidFileNameChars(string fileName)
        {
            string editedFileName = fileName;
            if (!string.IsNullOrEmpty(editedFileName))
            {
                // Splitting on every character from Path.GetInvalidFileNameChars and joining with
                // nothing deletes them, e.g. "a/b.txt" becomes "ab.txt". Null and empty input are
                // returned as they are.
                editedFileName = string.Join("", editedFileName.Split(System.IO.Path.GetInvalidFileNameChars()));
            }
            return editedFileName;
        }

        /// <summary>
        /// Same steps as the six-argument overload. It returns a pair whose key tells whether the
        /// title was trimmed and whose value holds the title and the limit actually applied, which
        /// is the configured one when an extension matched. A six-argument call binds to the
        /// string-returning overload because C# prefers the candidate that needs no default value,
        /// so this one is reached only when showMessageFileNameTruncated is passed.
        /// </summary>
        public KeyValuePair<bool, KeyValuePair<string, int>> FormatTitle(string title, int maxLength, bool hasExtension, bool ignoreUnderscores, ConfigCollection configs, bool enableNamingCheck, bool showMessageFileNameTruncated = false)
        {
            bool isFilenameTruted = false;
            string newTitle;

            if (enableNamingCheck)
            {
                newTitle = title.ToLower();
            }
            else
            {
                newTitle = title;
            }
            int extensionIndex = newTitle.LastIndexOf(".");
            bool useUnderscore = false;
            string ext = string.Empty;
            if (extensionIndex != -1)
                ext = title.Substring(extensionIndex);

            if (configs != null)
            {
                configs.Add(new Config { ValueName = ".xpt", StringValue = "64" });
                configs.Add(new Config { ValueName = ".sas", StringValue = "64" });
                foreach (IConfig config in configs)
                {
                    if (config.ValueName == ext)
                    {
                        maxLength = Convert.ToInt32(config.StringValue);
                        useUnderscore = true;
                        break;
                    }
                }
            }

            if (enableNamingCheck)
            {
                var regexCheck = ignoreUnderscores && useUnderscore ? new System.Text.RegularExpressions.Regex("[^a-z0-9_]") : new System.Text.RegularExpressions.Regex("[^a-z0-9]");
                newTitle = regexCheck.Replace(newTitle, "-");
            }

            if (hasExtension && extensionIndex > -1)
                newTitle = newTitle.Substring(0, extensionIndex) + "." + newTitle.Substring(extensionIndex + 1);

            // title is too long, trim, but make sure to keep the extension (as appropriate)
            try
            {
                if (newTitle.Length > maxLength)
                {
                    if (hasExtension)
                    {
                        int extLength = (ext.Length > 0 ? ext.Length : 4);
                        newTitle = newTitle.Substring(0, maxLength - extLength);
                        newTitle += title.Substring(title.LastIndexOf("."));
                    }
                    else
                    {
                        newTitle = newTitle.Substring(0, maxLength);
                    }

                    if (showMessageFileNameTruncated)
                    {
                        // The flag is set only after trimming succeeds; if trimming throws, it
                        // stays false.
                        isFilenameTruted = true;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("FormatTitle6:hasExtension exception", e);

            }
            var keyValuePair = new KeyValuePair<string, int>(newTitle, maxLength);
            return new KeyValuePair<bool, KeyValuePair<string, int>>(isFilenameTruted, keyValuePair);
        }
    }
}
