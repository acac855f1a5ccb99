/*
 * Builds the path of each configuration and template file from one base folder. Every property is
 * recomputed from the current setting on each read, and none checks that the file exists.
 */
using System;
using System.IO;

namespace VELTATIA.TRS.Viewer.Configuration
{
    /// <summary>
    /// Where the viewer's configuration and template files are: under the viewer setting
    /// "TemplateBasePath" (the program's folder when not set), in its Configuration folder, with the
    /// eCTD, eCTD4 and EAEU templates in folders of those names.
    /// </summary>
    public static class TemplatePath
    {
        public static string BasePath => ViewerAppSettings.GetViewerConfigValue("TemplateBasePath", AppContext.BaseDirectory);

        /// <summary>
        /// Private: callers reach these files only through the named paths below.
        /// </summary>
        private static string ConfigurationPath => Path.Combine(BasePath, "Configuration");

        public static string EctdConfigsPath => Path.Combine(ConfigurationPath, "eCTD");

        public static string Ectd4ConfigsPath => Path.Combine(ConfigurationPath, "eCTD4");

        public static string EAEUConfigsPath => Path.Combine(ConfigurationPath, "EAEU");

        public static string DossierCriteriaPath => Path.Combine(ConfigurationPath, "DossierCriteria.xml");

        public static string NavigateByRegional => Path.Combine(ConfigurationPath, "NavigateByRegional.xml");

        public static string AuditTrailDescriptionFormatConfigPath => Path.Combine(ConfigurationPath, "AuditTrailDescriptionFormat.xml");

        public static string AnnotationsConfigurationPath => Path.Combine(ConfigurationPath, "Annotations.xml");

        public static string SupportedFileExtensionConfigPath => Path.Combine(ConfigurationPath, "SupportedFileExtensions.xml");

        /// <summary>
        /// Unlike the eCTD templates, these files are not split by region or version.
        /// </summary>
        public static string GetEctd4SupportIchsPath => Path.Combine(Ectd4ConfigsPath, "SupportIchs.xml");

        public static string GetEctd4SupportRegionsPath => Path.Combine(Ectd4ConfigsPath, "SupportRegions.xml");

        public static string GetTemplateRegionPath(string region, string version)
        {
            // Path.Combine skips empty parts, so region "us" and version "2.3" give
            // Configuration/eCTD/us/2.3/region.xml, while a null region and version give
            // Configuration/eCTD/region.xml.
            return Path.Combine(EctdConfigsPath, region ?? string.Empty, version ?? string.Empty, "region.xml");
        }

        public static string GetTemplateDocumentMatrixPath(string region, string version)
        {
            // Same layout as the region file, with one folder per region and version.
            return Path.Combine(EctdConfigsPath, region ?? string.Empty, version ?? string.Empty, "document-matrix.xml");
        }
    }
}
