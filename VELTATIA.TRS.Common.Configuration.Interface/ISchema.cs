/*
 * Declares the settings of one document schema: DTD, style sheet and XSD files, prefix, namespaces
 * and root node, the file types that must be supported per module, size limits, utility checksums,
 * log levels and two report configurations. Most members are string arrays or flags with setters;
 * only the two report configurations are read-only.
 */
namespace VELTATIA.TRS.Common.Configuration.Interface
{
    public interface ISchema
    {
        string[] DtdFiles { get; set; }

        string[] StyleSheetFiles { get; set; }

        string[] CountryNodeIds { get; set; }

        string[] ValidFileTypes { get; set; }

        bool CommonEnvelope { get; set; }

        string[] AdditionalMustSupportedFileTypesICH { get; set; }

        string[] MustSupportedFileTypesSPL { get; set; }

        string[] MustSupportedFileTypesM1_14 { get; set; }

        string[] MustSupportedFileTypesM1_15 { get; set; }

        string[] MustSupportedFileTypesM2_M5 { get; set; }

        string[] MustSupportedFileTypesM3_M5 { get; set; }

        string[] MustSupportedFileTypesM4_M5 { get; set; }

        string Name { get; set; }

        string DocumentTypeName { get; set; }

        string Version { get; set; }

        string DtdVersion { get; set; }

        bool IsRegional { get; set; }

        bool Outdated { get; set; }

        bool DtdToRegional { get; set; }

        bool StyleSheetToRegional { get; set; }

        bool StyleSheetToModule1 { get; set; }

        string Prefix { get; set; }

        string RootNodeName { get; set; }

        string Namespace { get; set; }

        string XsdPath { get; set; }

        /// <summary>
        /// Folder and node name pairs of the sections for which security settings are allowed.
        /// </summary>
        ISection[] SectionsSecuritySettingsAreAllowed { get; set; }

        bool HasDescription { get; set; }

        bool HasVariation { get; set; }

        bool HasPIM { get; set; }

        bool HasEAF { get; set; }

        string Header { get; set; }

        string XLinkNamespace { get; set; }

        string RelatedSequenceXPath { get; set; }

        /// <summary>
        /// One size rule per file type, each with its own error level and message.
        /// </summary>
        IValidFileSize[] ValidFileSizes { get; set; }

        string Title { get; set; }

        string ValidValuesXml { get; set; }

        string InfoTypeAttributeName { get; set; }

        string SpecialFileSizeLimit { get; set; }

        /// <summary>
        /// File names paired with their checksums, one entry per file.
        /// </summary>
        IUtilChecksum[] UtilChecksums { get; set; }

        ILogLevel[] LogLevels { get; set; }

        /// <summary>
        /// Get-only, like ValidationReportConfiguration below.
        /// </summary>
        IReportConfig ReportConfiguration { get; }

        IReportConfig ValidationReportConfiguration { get; }
    }
}
