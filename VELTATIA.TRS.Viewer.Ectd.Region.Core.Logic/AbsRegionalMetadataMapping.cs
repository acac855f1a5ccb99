/*
 * Builds the file paths under the eCTD config folder for a region's metadata mapping and locale
 * files, and reads attribute values through the base class's GetValue. Missing region or version
 * inputs give empty paths rather than exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Viewer.Ectd.Core.Logic;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd4.Region.Entity;
using VELTATIA.TRS.Viewer.Configuration;
using log4net;
using VELTATIA.TRS.Viewer.Utilities;

namespace VELTATIA.TRS.Viewer.Ectd.Region.Core.Logic
{
    public abstract class AbsRegionalMetadataMapping : AbstractMetadataMapping
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(AbsRegionalMetadataMapping));

        public AbsRegionalMetadataMapping()
        { }

        public AbsRegionalMetadataMapping(string regionVersion, string region)
            : base(regionVersion, region)
        { }

        protected override string GetMetadataMappingFilePath(string regionVersion, string region, string langcode)
        {
            string fileMappingPath = string.Empty;
            if (!string.IsNullOrEmpty(regionVersion) && !string.IsNullOrEmpty(region))
            {
                string eCTDLocalesPath = TemplatePath.EctdConfigsPath + "\\" + region + "\\" + regionVersion;
                // A language other than the base class's default moves the file into
                // region-locales\{langcode}. For example, region "EU", version "3.0.4" and
                // language "fr" give ...\EU\3.0.4\region-locales\fr\RegionalEU304.xml.
                if (langcode != _defaultLanguageCode)
                {
                    eCTDLocalesPath = TemplatePath.EctdConfigsPath + "\\" + region + "\\" + regionVersion + "\\region-locales\\" + langcode;
                }
                // Dots are removed from the version in the file name, so "3.0.4" becomes "304".
                string fileName = "Regional" + region + regionVersion.Replace(".", "") + ".xml";
                fileMappingPath = eCTDLocalesPath + "\\" + fileName;
            }

            return fileMappingPath;
        }

        protected override string GetRegionLocaleFilePath(string regionVersion, string region)
        {
            string fileRegionLocalePath = string.Empty;
            if (!string.IsNullOrEmpty(regionVersion) && !string.IsNullOrEmpty(region))
            {

                // The locale file is always region-locales\region-locales.xml under the region and
                // version folder, independent of language.
                string eCTDLocalesPath = TemplatePath.EctdConfigsPath + "\\" + region + "\\" + regionVersion + "\\region-locales";
                string fileName = "region-locales.xml";
                fileRegionLocalePath = eCTDLocalesPath + "\\" + fileName;
            }

            return fileRegionLocalePath;
        }

        /// <summary>
        /// A missing key or an empty attribute value returns an empty string without calling
        /// GetValue. Otherwise the raw value is passed to GetValue for the given element, with
        /// "value" as the attribute and the language and last-version options.
        /// </summary>
        protected string GetValueFromAttribute(string metaCode, Dictionary<string, string> attributeValues, string key, string elementName, string langcode = "", bool isGetLastVersion = false)
        {
            string result = attributeValues.Keys.Contains(key) ? attributeValues[key] : string.Empty;
            if (!string.IsNullOrEmpty(result))
                result = GetValue(elementName, "value", result, langcode, isGetLastVersion);
            return result;
        }
    }
}
