/*
 * Options for one publication job, split into sections for general import settings, volumes,
 * output, tables, tabs, cross references, PDF settings, bookmarks, node covers and custom
 * variables, plus the options as an XmlDocument. PublicationJobOption creates every section up
 * front, so callers can reach a setting such as job.Output.Region without null checks. Inside the
 * sections, string settings start as empty strings, numbers at 0 and flags at false. Settings
 * whose types come from the imported Enums namespace start at those types' default values. The
 * SortedList settings stay null until assigned.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace VELTATIA.TRS.Common.Integration.Core.Model
{
    /// <summary>
    /// General import settings; RemoveEmptyNodes, MigrateVlmLinks and OnlyPdfRenditionDocument stay
    /// false unless set.
    /// </summary>
    public class PubOptionGeneral
    {
        public string ImportType { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
        public string Product { get; set; } = string.Empty;
        public string PublicationType { get; set; } = string.Empty;
        public string PublicationName { get; set; } = string.Empty;
        public string OutputType { get; set; } = string.Empty;
        public string TemplatePublication { get; set; } = string.Empty;
        public string DocumentImportOption { get; set; } = string.Empty;
        public bool RemoveEmptyNodes { get; set; }
        public bool MigrateVlmLinks { get; set; }
        public bool OnlyPdfRenditionDocument { get; set; }
    }

    /// <summary>
    /// Volume settings; VolumeSize and Threshold are plain ints that start at 0, with no range
    /// check here.
    /// </summary>
    public class PubOptionVolume
    {
        public string VolumeFormat { get; set; } = string.Empty;
        public int VolumeSize { get; set; } = 0;
        public string CoverPage { get; set; } = string.Empty;
        public int Threshold { get; set; } = 0;
        public string MasterPage { get; set; } = string.Empty;
        public bool CountAsPage { get; set; }
    }

    /// <summary>
    /// Output settings. BookmarkOption keeps its type's default value until set. VolPDFProperties
    /// is a non-generic SortedList, so its keys and values are typed as object, and it is null
    /// until assigned.
    /// </summary>
    public class PubOptionOutput
    {
        public string OutputLocation { get; set; } = string.Empty;
        public string OutputLocationVariable { get; set; } = string.Empty;
        public string PaperSize { get; set; } = string.Empty;
        public string NoValueStamp { get; set; } = string.Empty;
        public bool AutoReturnModuleTOC { get; set; }
        public bool AutoReturnOverallTOC { get; set; }
        public string MasterPage { get; set; } = string.Empty;
        public string PubStatus { get; set; } = string.Empty;
        public string Region { get; set; } = string.Empty;
        public string DTDVersion { get; set; } = string.Empty;
        public string IchVersion { get; set; } = string.Empty;
        public bool SectionNodesAdoptNextDocPagination { get; set; }
        public bool NodeCoversAdoptNextDocPagination { get; set; }
        public BookmarkOptions BookmarkOption { get; set; }
        public bool ScaleDown { get; set; }
        public bool PortraitOnLandscape { get; set; }
        /// <summary>
        /// Holds XML as text in a string property, apart from the PublishOption document.
        /// </summary>
        public string PrinterOptionXml { get; set; } = string.Empty;
        public SortedList VolPDFProperties { get; set; }
    }

    /// <summary>
    /// Settings for one content table; PubOptionTable keeps a list of these in ContentTables, and
    /// MatchRulesString holds the match rules as one string.
    /// </summary>
    public class PubOptionContentTable
    {
        public TableType TableType { get; set; }
        public bool IgnoreEmptyOutlineNodes { get; set; }
        public bool UseShortNodeTitle { get; set; }
        public bool UseNodeNumber { get; set; }
        public bool IncludeTableNodes { get; set; }
        public bool DoNotLinkExtraColumns { get; set; }
        public string FormatString { get; set; } = string.Empty;
        public string TableTemplate { get; set; } = string.Empty;
        public string MasterPage { get; set; } = string.Empty;
        public bool AddParentNode { get; set; }
        public TableContentType TableContentType { get; set; }
        public string MatchRulesString { get; set; } = string.Empty;
    }

    /// <summary>
    /// One numbered entry in PubOptionTable.ModuleRanges, pairing Number with a UseModules string
    /// and a UseAll flag.
    /// </summary>
    public class ModuleRangeModel
    {
        public int Number { get; set; }
        public string UseModules { get; set; } = string.Empty;
        public bool UseAll { get; set; }
    }

    /// <summary>
    /// Table settings; ContentTables and ModuleRanges start as empty lists, so items can be added
    /// directly, and TableBookmarkOptions keeps its type's default value until set.
    /// </summary>
    public class PubOptionTable
    {
        public bool SupressFirstTable { get; set; }
        public string TableLocation { get; set; } = string.Empty;
        public bool CountTablePage { get; set; }
        public List<PubOptionContentTable> ContentTables { get; set; } = new List<PubOptionContentTable>();
        public List<ModuleRangeModel> ModuleRanges { get; set; } = new List<ModuleRangeModel>();
        public bool NeesOverallTOC { get; set; }
        public BookmarkOptions TableBookmarkOptions { get; set; }        
    }

    /// <summary>
    /// Tab page settings: template, face-out flag, master page and format.
    /// </summary>
    public class PubOptionTab
    {
        public string TabTemplate { get; set; } = string.Empty;
        public bool IsFaceOut { get; set; }
        public string MasterPage { get; set; } = string.Empty;
        public string TabFormat { get; set; } = string.Empty;
    }
    
    /// <summary>
    /// Cross-reference settings: format string, pattern, margin and font held as strings, plus two
    /// flags.
    /// </summary>
    public class PubOptionCrossReference
    {
        public bool XRefNoStampIfInSameVol { get; set; }
        public string XrefFormatString { get; set; } = string.Empty;
        public string XrefPattern { get; set; } = string.Empty;
        public string XrefMargin { get; set; } = string.Empty;
        public string XrefFont { get; set; } = string.Empty;
        public bool XRefAddSuperScript { get; set; }        
    }

    /// <summary>
    /// PDF settings; the display, colour and version choices are free-form strings that are not
    /// validated here.
    /// </summary>
    public class PubOptionPdf
    {
        public bool PdfRemovePageThumbnails { get; set; }
        public string PdfInitialShow { get; set; } = string.Empty;
        public string PdfInitialPageLayout { get; set; } = string.Empty;
        public string PdfInitialMagnification { get; set; } = string.Empty;
        public string PdfLinkMagnification { get; set; } = string.Empty;
        public string PdfLinkTextColor { get; set; } = string.Empty;
        public bool IncludePublisherVLMLinks { get; set; }
        public bool IncludeStandaloneVLMLinks { get; set; }
        public bool PdfWebOptimization { get; set; }
        public string PdfOutputVersion { get; set; } = string.Empty;        
    }

    /// <summary>
    /// Bookmark settings; CollapseBookmarksOnOutput is an int rather than a flag, and it starts at
    /// 0.
    /// </summary>
    public class PubOptionBookmark
    {
        public BookmarkType BookmarkType { get; set; }
        public bool AddRootBookmark { get; set; }
        public int CollapseBookmarksOnOutput { get; set; }
        public bool UsePubStructForBookmarks { get; set; }
        public string PlaceHolderBookmarkText { get; set; } = string.Empty;
        public string DocBookmarkFormat { get; set; } = string.Empty;
        public bool MaintainOnlyBookmarksWithinSplit { get; set; }      
    }
    
    /// <summary>
    /// Node cover settings, with the same three members as the cover fields of PubOptionVolume.
    /// </summary>
    public class PubOptionNodeCover
    {
        public string CoverPage { get; set; } = string.Empty;
        public string MasterPage { get; set; } = string.Empty;
        public bool CountAsPage { get; set; }        
    }
    
    /// <summary>
    /// Variables is a public field with no initializer, so it is null until a caller assigns a
    /// SortedList, even though PublicationJobOption always creates this wrapper.
    /// </summary>
    public class PubOptionCustomVariable
    {
        public SortedList Variables;      
    }

    public class PublicationJobOption
    {
        public PubOptionGeneral General { get; set; } = new PubOptionGeneral();
        public PubOptionVolume Volume { get; set; } = new PubOptionVolume();
        public PubOptionOutput Output { get; set; } = new PubOptionOutput();
        public PubOptionTable Table { get; set; } = new PubOptionTable();
        public PubOptionTab Tab { get; set; } = new PubOptionTab();
        public PubOptionCrossReference CrossReference { get; set; } = new PubOptionCrossReference();
        public PubOptionPdf Pdf { get; set; } = new PubOptionPdf();
        public PubOptionBookmark Bookmark { get; set; } = new PubOptionBookmark();
        public PubOptionNodeCover NodeCover { get; set; } = new PubOptionNodeCover(); 
        public PubOptionCustomVariable CustomVariable { get; set; } = new PubOptionCustomVariable();
        /// <summary>
        /// Starts as an empty XmlDocument with no root element, not as null.
        /// </summary>
        public XmlDocument PublishOption { get; set; } = new XmlDocument();
    }
}
