/*
 * Loads per-language XML mapping documents and a list of region locales, then turns codes into
 * display values by querying those documents. The constructor reads the locale file first and then
 * loads one mapping document per locale code, or only the default "en" document when there are no
 * locales. The documents go into a dictionary keyed by language code. Lookups resolve a language
 * through RetrieveLanguageLocale, which falls back to the default code, and then search that
 * language's document by attribute, by sub-element text or by XPath. Subclasses supply the file
 * paths, and errors while loading or during document lookups are caught and logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using log4net;

namespace VELTATIA.TRS.Viewer.Ectd.Core.Logic
{
    public abstract class AbstractMetadataMapping
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(AbstractMetadataMapping));

        /// <summary>
        /// Sentinel string that GetMetadataValue returns when no metadata entry matches, so callers
        /// get a marker value rather than a null reference.
        /// </summary>
        protected const string NULL = "[NULL]";
        /// <summary>
        /// Keyed by language code. It stays null until LoadMetadataMappingFiles runs, and lookups
        /// do nothing while it is null.
        /// </summary>
        protected Dictionary<string, XDocument> _templateMappingFiles = null;
        protected XDocument _templateMappingFile = null;
        /// <summary>
        /// Stays null until LoadRegionLocaleFile runs, and stays an empty list when the locale file
        /// does not exist.
        /// </summary>
        protected List<RegionLocale> _regionLocales = null;
        protected string _defaultLanguageCode = "en";

        /// <summary>
        /// Loads nothing, so both the locale list and the dictionary stay null until a subclass
        /// loads them.
        /// </summary>
        public AbstractMetadataMapping()
        {
        }

        /// <summary>
        /// Locales must load before mapping files, because LoadMetadataMappingFiles loads one
        /// document per locale code.
        /// </summary>
        public AbstractMetadataMapping(string dtdVersion, string dtdName)
        {
            string regionLocaleFilePath = this.GetRegionLocaleFilePath(dtdVersion, dtdName);
            _log.DebugFormat("RegionalLocale file path: {0}", regionLocaleFilePath);
            // An empty path skips the locale load and leaves _regionLocales null, so only the
            // default-language mapping is loaded.
            if (!string.IsNullOrEmpty(regionLocaleFilePath))
            {
                this.LoadRegionLocaleFile(regionLocaleFilePath);
            }

            _log.DebugFormat("Initialize regional metadata mapping for {0}{1}", dtdName, dtdVersion);
            this.LoadMetadataMappingFiles(dtdName, dtdVersion);
        }

        /// <summary>
        /// Get the list of submission region locales
        /// </summary>
        public virtual List<RegionLocale> GetRegionLocales()
        {
            return this._regionLocales;
        }

        /// <summary>
        /// Retrieve the language locale based on the language code
        /// </summary>
        public virtual RegionLocale RetrieveLanguageLocale(string code)
        {
            // An empty code skips the search. A code missing from the list also falls back, so
            // "fr" with no "fr" locale yields a new locale with Code "en".
            RegionLocale regionLocale = string.IsNullOrEmpty(code) 
                ? null : this._regionLocales
                .Where(locale => locale.Code == code)
                .FirstOrDefault();
            return (regionLocale ?? new RegionLocale()
                {
                    Code = this._defaultLanguageCode
                });
        }

        protected abstract string GetMetadataMappingFilePath(string regionVersion, string region, string langcode = "");
        protected abstract string GetRegionLocaleFilePath(string regionVersion, string region);

        protected void LoadMetadataMappingFiles(string dtdName, string dtdVersion)
        {
            try
            {
                // Guard against reloading: a second call keeps the documents already loaded.
                if (_templateMappingFiles == null)
                {
                    this._templateMappingFiles = new Dictionary<string, XDocument>();
                    List<RegionLocale> locales = this.GetRegionLocales();
                    if (locales == null || locales.Count == 0)
                    {
                        this.LoadMetadataMappingFile(dtdVersion, dtdName, this._defaultLanguageCode);
                    }
                    else
                    {
                        foreach (var locale in locales)
                        {
                            this.LoadMetadataMappingFile(dtdVersion, dtdName, locale.Code);
                        }
                    }
                }
                if (this._templateMappingFile == null)
                {
                    // If no default-language document was loaded (for example, the locales list
                    // only "fr"), the indexer throws KeyNotFoundException. That is logged below,
                    // leaving _templateMappingFile null while the other languages stay in the
                    // dictionary.
                    this._templateMappingFile = this._templateMappingFiles[this._defaultLanguageCode];
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        protected void LoadMetadataMappingFile(string dtdVersion, string dtdName, string langcode)
        {
            try
            {
                string regionMetadataMappingFile = GetMetadataMappingFilePath(dtdVersion, dtdName, langcode);
                // A missing file is only logged and never added. Later lookups for that code then
                // throw KeyNotFoundException inside their own try blocks and return their fallback
                // value.
                if (File.Exists(regionMetadataMappingFile))
                {
                    _log.DebugFormat("Loading regional mapping file path: {0}", regionMetadataMappingFile);
                    // Add throws when a language code repeats; the exception is caught below and
                    // the first document is kept.
                    this._templateMappingFiles.Add(langcode, XDocument.Load(regionMetadataMappingFile));
                }
                else
                {
                    _log.Error("No Regional mapping file path: " + regionMetadataMappingFile);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        protected void LoadRegionLocaleFile(string filePath)
        {
            try
            {
                // Loads only once; later calls keep the existing list.
                if (this._regionLocales == null)
                {
                    this._regionLocales = new List<RegionLocale>();
                    if (File.Exists(filePath))
                    {
                        XDocument localeXml = XDocument.Load(filePath);
                        this._regionLocales = (new RegionLocaleParser()).Parse(localeXml);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged only at debug level, which can leave _regionLocales as an empty list.
                _log.Debug(ex);
            }
        }

        protected virtual string GetValue(string elementName, string attributeName, string attributeValue, string langCode = "", bool isGetLastVersion = false)
        {
            // A null or empty code returns null before any document is touched.
            if (string.IsNullOrEmpty(attributeValue))
                return null;

            // The input code is the fallback, so a lookup with no match or a caught error echoes
            // the code back.
            var result = attributeValue;
            try
            {
                if (_templateMappingFiles != null)
                {
                    langCode = this.RetrieveLanguageLocale(langCode).Code;
                    // Compares trimmed values case-insensitively, and elements without the
                    // attribute never match. The query is lazy and runs when enumerated below.
                    IEnumerable<XElement> elements = _templateMappingFiles[langCode].Descendants(elementName).Where(e => e.Attribute(attributeName)?.Value.Trim().Equals(attributeValue.Trim(), StringComparison.OrdinalIgnoreCase) ?? false);
                    if (isGetLastVersion)
                    {
                        // Picks the match whose parent has the highest numeric "version"
                        // attribute. With parents at "1.2" and "2.0", the "2.0" one wins. In this
                        // branch no match gives an empty string, not the input code.
                        var lastVersionElement = elements.OrderByDescending(e =>
                        {
                            var versionStr = e.Parent?.Attribute("version")?.Value ?? string.Empty;
                            return OrderVersion(versionStr);
                        }).FirstOrDefault();
                        result = lastVersionElement?.Value ?? string.Empty;
                    }
                    else
                    {
                        // Without version ordering, the first match in document order wins.
                        if (elements != null && elements?.Count() > 0)
                            result = elements.ElementAt(0).Value;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(string.Format("There is an exception while retrieving value: '{0}', code '{1}'.", elementName, attributeValue), ex);
            }

            return result;
        }

        protected virtual string GetSubElementValue(string elementName, string subElementCode, string attributeValue, string subElementName, string langcode = "")
        {
            string result = attributeValue;
            try
            {
                if (this._templateMappingFiles != null)
                {
                    langcode = this.RetrieveLanguageLocale(langcode).Code;
                    // Matches on the trimmed, case-insensitive text of the child element named
                    // subElementCode rather than on an attribute.
                    IEnumerable<XElement> elements = this._templateMappingFiles[langcode].Descendants(elementName).Where(element => element.Element(subElementCode).Value.Trim().Equals(attributeValue.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (elements.Count() > 0)
                    {
                        // Returns the text of a different child of the first match, so one child
                        // serves as the key and another as the value.
                        result = elements.ElementAt(0).Element(subElementName).Value;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(string.Format("There is an exception while retrieving value: '{0}', code '{1}'.", elementName, attributeValue), ex);
            }
            return result;
        }

        /// <summary>
        /// Get the value by xpath from template mapping file
        /// </summary>
        public virtual string GetValue(string xPath, string langcode = "")
        {
            string result = string.Empty;
            try
            {
                if (this._templateMappingFiles != null && this._templateMappingFiles.Count > 0)
                {
                    // A non-empty code is used as given without checking the locale list, while an
                    // empty code resolves to the default.
                    langcode = string.IsNullOrEmpty(langcode)
                        ? this.RetrieveLanguageLocale(langcode).Code : langcode;
                    // The XPath runs against the whole document, and only the first matching
                    // element is used. No match leaves the empty-string result.
                    XElement element = this._templateMappingFiles[langcode].XPathSelectElement(xPath);
                    if (element != null)
                    {
                        result = element.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(string.Format("There is an exception while retrieving value of xpath: '{0}'", xPath), ex);
            }
            return result;
        }

        /// <summary>
        /// Get metadata value
        /// </summary>
        protected virtual string GetMetadataValue(MetadataFolder metadataFolder, string metadataName, string langCode = "")
        {
            // Name comparison is exact and case-sensitive, and the first entry with that name
            // wins.
            foreach (Metadata meta in metadataFolder.MetadataGroup.MetaList)
            {
                if (meta.Name.Equals(metadataName))
                {
                    return meta.Value;
                }
            }
            return NULL;
        }

        /// <summary>
        /// Get value from all available language
        /// </summary>
        public Dictionary<string, string> GetValueFromAllLanguage(string elementName, string attributeName, string attributeValue)
        {
            Dictionary<string, string> valueByLanguages = new Dictionary<string, string>();
            List<RegionLocale> locales = this.GetRegionLocales();
            if (locales != null && locales.Count > 0)
            {
                foreach (var locale in locales)
                {
                    // One entry per locale, so locale codes must be unique or Add throws here.
                    valueByLanguages.Add(locale.Code, GetValue(elementName,
                        attributeName, attributeValue, locale.Code));
                }
            }
            else
            {
                // GetValue is called with an empty language code, which resolves to the default
                // code.
                valueByLanguages.Add(this._defaultLanguageCode, GetValue(elementName,
                      attributeName, attributeValue));
            }

            return valueByLanguages;
        }

        /// <summary>
        /// The base implementation returns the code unchanged, so a country name appears only where
        /// a subclass overrides this.
        /// </summary>
        public virtual string GetCountryName(string countryCode)
        {
            return countryCode;
        }

        public virtual string GetLanguageName(string languageCode)
        {
            return languageCode;
        }

        private double OrderVersion(string versionStr)
        {
            if (string.IsNullOrEmpty(versionStr))
                return 0;

            // A failed parse leaves 0, ranking that entry with the unversioned ones. Versions
            // compare as numbers, so "1.10" parses as 1.1 and ranks below "1.9".
            _ = double.TryParse(versionStr, out var versionInt);
            return versionInt;
        }
    }
}
