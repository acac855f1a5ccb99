using System.Collections;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Options that control publishing, saved to XML and read back from it.
    /// </summary>
    public interface IPubOptions
    {
        /// <summary>
        /// Import type as a string.
        /// </summary>
        string ImportType { get; set; }

        /// <summary>
        /// When true, links to the module TOC are added automatically.
        /// </summary>
        bool AutoReturnModuleTOC { get; set; }

        /// <summary>
        /// When true, a root bookmark is added.
        /// </summary>
        bool AddRootBookmark { get; set; }

        /// <summary>
        /// whether to add ovearll toc
        /// </summary>
        bool AutoReturnOverallTOC { get; set; }

        /// <summary>
        /// Bookmark options for documents; TableBookmarkOptions apply to tables.
        /// </summary>
        BookmarkOptions BookmarkOptions { get; set; }

        /// <summary>
        /// table bookmark options for generate table bookmarks
        /// </summary>
        BookmarkOptions TableBookmarkOptions { get; set; }

        /// <summary>
        /// bookmark type
        /// </summary>
        BookmarkType BookmarkType { get; set; }

        /// <summary>
        /// whether to collapse bookmark on output
        /// </summary>
        int CollapseBookmarksOnOutput { get; set; }

        
        /// <summary>
        /// if to count Table as a Page
        /// </summary>
        bool CountTablePage { get; set; }

        /// <summary>
        /// bookmark for document 
        /// </summary>
        string DocBookmarkFormat { get; set; }
        /// <summary>
        /// DTD version the output targets.
        /// </summary>
        string DTDVersion { get; set; }
        /// <summary>
        /// whether to enable table bookmarks
        /// </summary>
        bool GenerateTableBookmarks { get; set; }

        /// <summary>
        /// whether to include publisher vlm links
        /// </summary>
        bool IncludePublisherVLMLinks { get; set; }
        /// <summary>
        /// whether to include standalone vlm links
        /// </summary>
        bool IncludeStandaloneVLMLinks { get; set; }

        /// <summary>
        /// When true, only bookmarks inside the split are kept.
        /// </summary>
        bool MaintainOnlyBookmarksWithinSplit { get; set; }

        /// <summary>
        /// Ranges of modules.
        /// </summary>
        CollectionBase ModuleRanges { get; set; }

        /// <summary>
        /// Marks that an overall TOC is needed.
        /// </summary>
        bool NeesOverallTOC { get; set; }

        /// <summary>
        /// When true, node covers and section nodes use the pagination of the next document.
        /// </summary>
        bool NodeCoversAdoptNextDocPagination { get; set; }

        /// <summary>
        /// Text stamped where a variable has no value.
        /// </summary>
        string NoValueStamp { get; set; }
        /// <summary>
        /// Kind of output to produce.
        /// </summary>
        OutputType OutputType { get; set; }

        /// <summary>
        /// Sets the initial magnification parameter for the overall and volume tool-bar omd pdf documents.
        /// </summary>
        string PdfInitialMagnification { get; set; }

        /// <summary>
        /// Indicates the initial page layout of the overall and volume tool-bar and pdf cumulative documents.
        /// </summary>
        string PdfInitialPageLayout { get; set; }

        /// <summary>
        /// Initial window visibility options for the overall & volume tool-bar & cumulative PDF file.
        /// </summary>
        string PdfInitialShow { get; set; }

        /// <summary>
        /// PDF link magnification, text colour, output version and optimisation settings.
        /// </summary>
        string PdfLinkMagnification { get; set; }

        string PdfLinkTextColor { get; set; }

        string PdfOutputVersion { get; set; }

        bool PdfRemovePageThumbnails { get; set; }

        bool PdfWebOptimization { get; set; }

        /// <summary>
        /// Bookmark text used for placeholder nodes.
        /// </summary>
        string PlaceHolderBookmarkText { get; set; }

        /// <summary>
        /// When true, portrait pages are placed on landscape.
        /// </summary>
        bool PortraitOnLandscape { get; set; }

        /// <summary>
        /// Region, which selects configuration together with the versions.
        /// </summary>
        string Region { get; set; }

        /// <summary>
        /// When true, pages are scaled down.
        /// </summary>
        bool ScaleDown { get; set; }

        bool SectionNodesAdoptNextDocPagination { get; set; }

        /// <summary>
        /// When true, the first table is suppressed.
        /// </summary>
        bool SupressFirstTable { get; set; }

        /// <summary>
        /// Format string for tabs.
        /// </summary>
        string TabFormat { get; set; }

        /// <summary>
        /// DMS and PDF properties for tables and volumes; GetPropertyList picks among them by
        /// PropertyType.
        /// </summary>
        SortedList TableDMSProperties { get; set; }

        SortedList TablePDFProperties { get; set; }

        SortedList VolDMSProperties { get; set; }

        SortedList VolPDFProperties { get; set; }

        /// <summary>
        /// Key of the template these options come from.
        /// </summary>
        long TemplateID { get; set; }

        /// <summary>
        /// Threshold value, as an int.
        /// </summary>
        int Threshold { get; set; }

        /// <summary>
        /// When true, bookmarks follow the publication structure.
        /// </summary>
        bool UsePubStructForBookmarks { get; set; }

        /// <summary>
        /// Format string for volume names.
        /// </summary>
        string VolumeFormat { get; set; }

        /// <summary>
        /// Cross reference options: a superscript, and no stamp when the target is in the same
        /// volume.
        /// </summary>
        bool XRefAddSuperScript { get; set; }

        bool XRefNoStampIfInSameVol { get; set; }
        /// <summary>
        /// sets the output location variable to use to create the output location
        /// for a symbolically renamed publication.
        /// </summary>
        string OutputLocationVariable { get; set; }

        /// <summary>
        /// gets the xml string representation of this options.
        /// </summary>
        string GetOptionsXml();

        /// <summary>
        /// Returns one of the property lists, chosen by type.
        /// </summary>
        SortedList GetPropertyList(PropertyType propertyType);

        /// <summary>
        /// initializes the options  from the string representation of the option xml.
        /// </summary>
        /// <param name="strOptionsXml"></param>
        void InitializeOptions(string strOptionsXml);

        /// <summary>
        /// ICH version used.
        /// </summary>
        string IchVersion { get; set; }

        /// <summary>
        /// Rules for creating PDF renditions and the TOC automatically.
        /// </summary>
        bool AutoCreatePdfRendition { get; set; }

        bool CreatePdfRenditionWhenFileIsAdded { get; set; }

        bool AutoCreateTOC { get; set; }

        /// <summary>
        /// When true, ICH metadata is left off the output.
        /// </summary>
        bool IsDisablePubICHMetadata { get; set; }
        /// <summary>
        /// enables / disable shuchubei pub publish regional metadata add properties.
        /// When this variable is true then regional metadata will not be added to entire outputs
        /// </summary>
        bool IsDisableRegionalMetadata { get; set; }
    }
}
