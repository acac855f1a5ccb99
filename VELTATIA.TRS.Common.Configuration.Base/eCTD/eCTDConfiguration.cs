/*
 * Defines the XML-serializable settings for eCTD schemas. A Schemas root lists Schema elements,
 * each carrying file lists, flags, paths, sections, file-size limits, checksums, log levels and
 * report settings. Nested collections are serialized through public fields of concrete types,
 * while XmlIgnore'd properties of interface types expose the same arrays to callers of ISchema.
 * ValidFileSize turns its textual size into a megabyte limit and checks file lengths against it.
 */
using System;
using VELTATIA.TRS.Common.Configuration.Interface;
using System.Xml.Serialization;

namespace VELTATIA.TRS.Common.Configuration.Base.eCTD
{
  public class LogLevel : ILogLevel
  {
    #region Properties

    public string Name { get; set; }
    public string Level { get; set; }
    #endregion
  }

  public class Schema : ISchema, IDisposable
  {
    /// <summary>
    /// The string arrays start empty, so elements missing from the XML leave empty arrays rather
    /// than null.
    /// </summary>
    public string[] DtdFiles { get; set; } = new string[] { };
    public string[] StyleSheetFiles { get; set; } = new string[] { };
    public string[] CountryNodeIds { get; set; } = new string[] { };
    public string[] ValidFileTypes { get; set; } = new string[] { };
    public bool CommonEnvelope { get; set; } = true;
	public string[] AdditionalMustSupportedFileTypesICH { get; set; } = new string[] { };


    public string[] MustSupportedFileTypesSPL { get; set; } = new string[] { };
    public string[] MustSupportedFileTypesM1_14 { get; set; } = new string[] { };
    public string[] MustSupportedFileTypesM1_15 { get; set; } = new string[] { };
    public string[] MustSupportedFileTypesM2_M5 { get; set; } = new string[] { };
    public string[] MustSupportedFileTypesM3_M5 { get; set; } = new string[] { };
    public string[] MustSupportedFileTypesM4_M5 { get; set; } = new string[] { };

    #region Properties

    /// <summary>
    /// XmlSerializer maps these public properties to child elements of the same name.
    /// </summary>
    public string Name { get; set; }
    public string DocumentTypeName { get; set; }
    public string Version { get; set; }
    public string DtdVersion { get; set; }
    public bool IsRegional { get; set; }
    public bool Outdated { get; set; }
    public bool DtdToRegional { get; set; }
    public bool StyleSheetToRegional { get; set; }
    public bool StyleSheetToModule1 { get; set; }
    public string Prefix { get; set; }
    public string RootNodeName { get; set; }
    public string Namespace { get; set; }
    public string XsdPath { get; set; }

    /// <summary>
    /// XmlSerializer cannot handle interface types, so the concrete field carries the data and the
    /// interface property reads it. The property's setter discards values, so assignments must go
    /// to the field. The field has no initializer and stays null when the element is absent.
    /// </summary>
    [XmlArray("SectionsSecuritySettingsAreAllowed")]
    public Section[] SectionsSecuritySettingsAreAllowedForXml;
    [XmlIgnore]
    public ISection[] SectionsSecuritySettingsAreAllowed { get => SectionsSecuritySettingsAreAllowedForXml; set { } }

    public bool HasDescription { get; set; }
    public bool HasVariation { get; set; }
    public bool HasPIM { get; set; }
    public bool HasEAF { get; set; }
    public string Header { get; set; }
    public string XLinkNamespace { get; set; }
    public string RelatedSequenceXPath { get; set; }

    [XmlArray("ValidFileSizes")]
    public ValidFileSize[] ValidFileSizesForXml;
    [XmlIgnore]
    public IValidFileSize[] ValidFileSizes { get => ValidFileSizesForXml; set { } }

    public string Title { get; set; }
    public string ValidValuesXml { get; set; }
    public string InfoTypeAttributeName { get; set; }
    public string SpecialFileSizeLimit { get; set; }

    [XmlArray("UtilChecksums")]
    public UtilChecksum[] UtilChecksumsForXml;
    [XmlIgnore]
    public IUtilChecksum[] UtilChecksums { get => UtilChecksumsForXml; set { } }

    [XmlArray("LogLevels")]
    public LogLevel[] LogLevelsForXml;
    [XmlIgnore]
    public ILogLevel[] LogLevels { get => LogLevelsForXml; set { } }

    /// <summary>
    /// IsNullable writes a null config as an element marked nil instead of omitting it.
    /// ReportConfiguration only reads this property.
    /// </summary>
    [XmlElement("Report", IsNullable = true)]
    public ReportConfig ReportConfigXml { get; set; }
    [XmlIgnore]
    public IReportConfig ReportConfiguration { get => this.ReportConfigXml; }

    [XmlElement("ValidationReport", IsNullable = true)]
    public ReportConfig ValidationReportConfigXml { get; set; }
    [XmlIgnore]
    public IReportConfig ValidationReportConfiguration { get => this.ValidationReportConfigXml; }

    #endregion
    #region Methods

    public virtual void Dispose()
    {
    }
    #endregion
  }

  /// <summary>
  /// Because of XmlElement on the array, Schema elements sit directly under the root with no
  /// wrapper element.
  /// </summary>
  [XmlType("Schemas")]
  public class Schemas
  {
    [XmlElement("Schema")]
    public Schema[] SchemaCollection { get; set; }
  }

  public class Section : ISection
  {
    #region Properties

    public string FolderName { get; set; }
    public string NodeName { get; set; }
    #endregion
  }

  public class ValidXMLContext : IValidXMLContext
  {
    #region Properties

    public string CodeSystem { get; set; }
    public string TagNames { get; set; }
    public string AttributeName { get; set; }
    public bool IsOld { get; set; }
    #endregion
  }

  public class UtilChecksum : IUtilChecksum
  {
    #region Properties

    public string FileName { get; set; }
    public string Checksum { get; set; }
    #endregion
  }
  
  public class ReportConfig : IReportConfig
  {
    public string OutputFolder { get; set; }
    public string ReportFileName { get; set; }
    public string ReportTemplate { get; set; }
    public string ReportStyle { get; set; }
  }

  public class ValidFileSize : IValidFileSize
  {
    #region Properties

    public string ErrorLevel { get; set; }
    public string FileType { get; set; }
    public string LogMessage { get; set; }
    public string Size { get; set; }

    /// <summary>
    /// Parses Size as a whole number. Null, empty or non-numeric text gives 0.
    /// </summary>
    public long FileSize
    {
      get
      {
        long size = 0;
        if (!long.TryParse(Size, out size))
        {
          size = 0;
        }
        return size;
      }
    }

    /// <summary>
    /// Size counts megabytes of 1048576 bytes, and a limit of 0 or less disables the check. For
    /// Size "5" the limit is 5242880 bytes, so a file of 5242880 bytes passes and one of 5242881
    /// fails.
    /// </summary>
    public bool IsFileSizeValid(long actualFileSize)
    {
      long validSize = this.FileSize;
      if (validSize <= 0) return true;

      if (actualFileSize > (validSize * 1048576)) return false;

      return true;
    }
    #endregion
  }
}
