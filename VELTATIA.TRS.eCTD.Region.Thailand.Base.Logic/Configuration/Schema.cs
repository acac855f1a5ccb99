using VELTATIA.TRS.Common.Configuration.Base;
using VELTATIA.TRS.Common.Configuration.Base.eCTD;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Placeholder.Interface;
using VELTATIA.TRS.eCTD.Region.Thailand.Base.Interface;
using System;
using System.Xml.Serialization;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic.Configuration
{
    /// <summary>
    /// Regional schema settings filled by XmlSerializer. Arrays come in through the public
    /// ...ForXml fields, and the interface properties marked XmlIgnore expose them, so the
    /// serializer sees each list only once.
    /// </summary>
    public class Schema : ISchema, IDisposable
    {
        #region Private XmlProperty
        /// <summary>SectionsSecuritySettingsAreAllowedFor XML TEXT</summary>
        [XmlArray("SectionsSecuritySettingsAreAllowed")]
        public VELTATIA.TRS.Common.Configuration.Base.eCTD.Section[] SectionsSecuritySettingsAreAllowedForXml;
        /// <summary>ValidFile Sizes XML TEXT</summary>
        [XmlArray("ValidFileSizes")]
        public VELTATIA.TRS.Common.Configuration.Base.eCTD.ValidFileSize[] ValidFileSizesForXml;
        /// <summary>UtilChecksums XML TEXT</summary>
        [XmlArray("UtilChecksums")]
        public VELTATIA.TRS.Common.Configuration.Base.eCTD.UtilChecksum[] UtilChecksumsForXml;
        /// <summary>LogLevels XML TEXT</summary>
        [XmlArray("LogLevels")]
        public VELTATIA.TRS.Common.Configuration.Base.eCTD.LogLevel[] LogLevelsForXml;
        #endregion
        #region ISchema
        /// <summary>Name</summary>
        /// <value>Name.</value>
        public string Name { get; set; }
        /// <summary>DocumentTypeName</summary>
        /// <value>DocumentTypeName.</value>
        public string DocumentTypeName { get; set; }
        /// <summary>Version</summary>
        /// <value>Version.</value>
        public string Version { get; set; }
        /// <summary>DtdVersion</summary>
        /// <value>DtdVersion.</value>
        public string DtdVersion { get; set; }
        /// <summary>IsRegional</summary>
        /// <value>IsRegional.</value>
        public bool IsRegional { get; set; }
        /// <summary>Outdated</summary>
        /// <value>Outdated.</value>
        public bool Outdated { get; set; }
        /// <summary>DtdVersion To Regional .dtd and .ent files</summary>
        /// <value>DtdToRegional.</value>
        public bool DtdToRegional { get; set; }
        /// <summary>StyleSheet files To Regional .xsl and .xslt files</summary>
        /// <value>StyleSheetToRegional.</value>
        public bool StyleSheetToRegional { get; set; }
        /// <summary>StyleSheet files To Module1 .xsl and .xslt files</summary>
        /// <value>StyleSheetToModule1.</value>
        public bool StyleSheetToModule1 { get; set; }
        /// <summary>Prefix</summary>
        /// <value>Prefix.</value>
        public string Prefix { get; set; }
        /// <summary>Root Node Name</summary>
        /// <value>RootNodeName.</value>
        public string RootNodeName { get; set; }
        /// <summary>NameSpace</summary>
        /// <value>Namespace.</value>
        public string Namespace { get; set; }
        /// <summary>XSD file physical path</summary>
        /// <value>XsdPath.</value>
        public string XsdPath { get; set; }
        /// <summary>Sections With A Security Options Accepted</summary>
        /// <value>SectionsSecuritySettingsAreAllowed.</value>
        [XmlIgnore]
        public ISection[] SectionsSecuritySettingsAreAllowed
        {
            // Returns the deserialized array itself, so the getter yields null when the XML has no
            // SectionsSecuritySettingsAreAllowed element.
            get
            {
                ISection[] s = SectionsSecuritySettingsAreAllowedForXml;
                return s;
            }
            // Assignments are ignored; the contents can be changed only through
            // SectionsSecuritySettingsAreAllowedForXml.
            set
            {
            }
        }
        /// <summary>Environ Risk Section</summary>
        [XmlElement("EnvironRiskSection", IsNullable = true)]
        public EnvironRiskSection EnvironRiskSectionForXml { get; set; }
        /// <summary>Environ Risk Section</summary>
        [XmlIgnore]
        public IEnvironRiskSection EnvironRiskSection { get { return EnvironRiskSectionForXml; } }
        /// <summary>IsHasDescription</summary>
        /// <value>HasDescription.</value>
        public bool HasDescription
        {
            // Auto-property with no default, so it reads false unless the configuration sets it.
            get;
            set;
        }
        /// <summary>IsHasVariation</summary>
        /// <value>HasVariation.</value>
        public bool HasVariation
        {
            get;
            set;
        }
        /// <summary>IsHasPIM</summary>
        /// <value>HasPIM.</value>
        public bool HasPIM
        {
            get;
            set;
        }
        /// <summary>IsHasEAF</summary>
        /// <value>HasEAF.</value>
        public bool HasEAF
        {
            get;
            set;
        }
        /// <summary>Schema File Header String</summary>
        /// <value>Header.</value>
        public string Header { get; set; }
        /// <summary>XLink NameSpace</summary>
        /// <value>XLinkNamespace.</value>
        public string XLinkNamespace
        {
            get;
            set;
        }
        /// <summary>RelatedSequence XPath on PlaceHolder</summary>
        /// <value>RelatedSequenceXPath.</value>
        public string RelatedSequenceXPath
        {
            get;
            set;
        }
        /// <summary>Regions Valid File Sizes</summary>
        /// <value>ValidFileSizes.</value>
        [XmlIgnore]
        public IValidFileSize[] ValidFileSizes
        {
            get
            {
                // Null when ValidFileSizes is absent from the configuration; callers have to allow
                // for a missing list.
                IValidFileSize[] s = ValidFileSizesForXml;
                return s;
            }
            // The setter discards the value, so assigning through the interface has no effect on
            // ValidFileSizesForXml.
            set
            {
            }
        }
        #endregion
        #region Title
        /// <summary>TitleSettings</summary>
        /// <value>Title.</value>
        public string Title { get; set; }
        #endregion
        #region Region Specific Functions
        #region LifeCycleStructureBreachPDFProtection
        /// <value>AdditionalMustSupportedFileTypesICH.</value>
        public string[] AdditionalMustSupportedFileTypesICH { get; set; } = new string[0];
        #endregion
        #endregion
        #region ValidValues
        /// <summary>ValidValuesXml</summary>
        /// <value>ValidValuesXml.</value>
        public string ValidValuesXml
        {
            get;
            set;
        }
        /// <summary>InfoTypeAttributeName</summary>
        /// <value>InfoTypeAttributeName.</value>
        public string InfoTypeAttributeName
        {
            get;
            set;
        }
        #endregion
        #region Special File Size Limit
        /// <summary>SpecialFileSizeLimit</summary>
        /// <value>SpecialFileSizeLimit.</value>
        public string SpecialFileSizeLimit
        {
            // Kept as a string, not a number, so any parsing and its failure handling happen where
            // the value is used.
            get;
            set;
        }
        #endregion
        #region Util Checksums
        /// <summary>UtilChecksums</summary>
        /// <value>UtilChecksums.</value>
        [XmlIgnore]
        public IUtilChecksum[] UtilChecksums
        {
            get
            {
                // Same pattern as the other arrays: a direct view of UtilChecksumsForXml, null
                // when the XML has no UtilChecksums element.
                IUtilChecksum[] s = UtilChecksumsForXml;
                return s;
            }
            // Writes are dropped; use UtilChecksumsForXml to change the checksums.
            set
            {
            }
        }
        #endregion
        #region LogLevels
        /// <summary>LogLevels</summary>
        /// <value>LogLevels.</value>
        [XmlIgnore]
        public ILogLevel[] LogLevels
        {
            get
            {
                // Returns LogLevelsForXml unchanged; null if the configuration has no LogLevels
                // list.
                ILogLevel[] s = LogLevelsForXml;
                return s;
            }
            // The setter discards the value, so log levels can be set only through the XML-bound
            // field.
            set
            {
            }
        }
        #endregion
        #region Report Config Setting
        /// <summary>Report</summary>
        [XmlElement("Report", IsNullable = true)]
        public ReportConfig ReportConfigXml { get; set; }
        /// <summary>Report</summary>
        [XmlIgnore]
        public IReportConfig ReportConfiguration { get { return ReportConfigXml; } }

        /// <summary>Report</summary>
        [XmlElement("ValidationReport", IsNullable = true)]
        public ReportConfig ValidationReportConfigXml { get; set; }
        /// <summary>Report</summary>
        [XmlIgnore]
        public IReportConfig ValidationReportConfiguration { get { return ValidationReportConfigXml; } }
        #endregion
        #region Constructors
        /// <summary>
        /// Default Constructor for the Class Schema.
        /// </summary>
        public Schema()
        {
        }
        #endregion
        #region IDisposable
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or
        /// resetting unmanaged resources.
        /// </summary>
        public virtual void Dispose()
        {
        }
        #endregion
        #region Missing Properties
        /// <summary>
        /// Array of strings of the DTD files.
        /// </summary>
        /// <value>The DTD files.</value>
        public string[] DtdFiles
        {
            // Starts as an empty array rather than null, so enumerating it is safe even when the
            // XML leaves it out.
            get; set;
        } = new string[0];
        /// <summary>
        /// Array of strings of the style sheet files.
        /// </summary>
        /// <value>The style sheet files.</value>
        public string[] StyleSheetFiles
        {
            get; set;
        } = new string[0];

        /// <summary>
        /// Array of strings of the CountryNodeIds (Module1, Envelopes) that are applicable to the region.
        /// </summary>
        /// <value>The country node ids.</value>
        public string[] CountryNodeIds
        {
            // Empty by default: when nothing is configured, no country node ids apply.
            get; set;
        } = new string[0];

        /// <summary>
        /// Array of strings of the types of files that are valid.
        /// </summary>
        /// <value>The valid file types.</value>
        public string[] ValidFileTypes
        {
            // An empty default means no file types are listed, not that every type is accepted.
            get; set;
        } = new string[0];

        /// <summary>
        /// If the submissions should have the common envelope settings for vnode, additional identify and receiver elements.
        /// </summary>
        /// <value><c>true</c> if [common envelope]; otherwise, <c>false</c>.</value>
        public bool CommonEnvelope { get; set; } = true;
        #endregion
        #region M1-14-Structure
        /// <summary>File types that should be present sequence folder.</summary>
        /// <value>The must support fileTypes.</value>
        public string[] MustSupportedFileTypesM1_14 { get; set; } = new string[0];
        #endregion
        #region M1-15-Structure
        /// <summary>File types that should be present sequence folder.</summary>
        /// <value>The must support fileTypes.</value>
        public string[] MustSupportedFileTypesM1_15 { get; set; } = new string[0];
        #endregion
        #region M2 - M5 
        /// <summary>File types that should be present sequence folder.</summary>
        /// <value>The must support fileTypes.</value>
        public string[] MustSupportedFileTypesM2_M5 { get; set; } = new string[0];
        #endregion
        #region M3 - M5 
        /// <summary>File types that should be present sequence folder.</summary>
        /// <value>The must support fileTypes.</value>
        public string[] MustSupportedFileTypesM3_M5 { get; set; } = new string[0];
        #endregion
        #region M4 - M5 
        /// <summary>File types that should be present sequence folder.</summary>
        /// <value>The must support fileTypes.</value>
        public string[] MustSupportedFileTypesM4_M5 { get; set; } = new string[0];
        #endregion

        #region SPL-Structure
        /// <summary>File types that should be present sequence folder.</summary>
        /// <value>The must support fileTypes.</value>
        public string[] MustSupportedFileTypesSPL { get; set; } = new string[0];
        #endregion

    }
}
