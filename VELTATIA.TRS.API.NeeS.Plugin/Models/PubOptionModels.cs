using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    /// <summary>
    /// Automation tab options; HasChanged is not set by the constructor and stays false until the
    /// caller sets it.
    /// </summary>
    public class PubOptionAutomationModel
    {
        public bool HasChanged { get; set; }

        public bool AutoCreatePdfRendition { get; set; }

        public bool CreatePdfRenditionWhenFileIsAdded { get; set; }

        public bool AutoCreateTOC { get; set; }
        public PubOptionAutomationModel(bool autoCreatePdfRendition,
            bool createPdfRenditionWhenFileIsAdded,
            bool autoCreateToc)
        {
            AutoCreatePdfRendition = autoCreatePdfRendition;
            CreatePdfRenditionWhenFileIsAdded = createPdfRenditionWhenFileIsAdded;
            AutoCreateTOC = autoCreateToc;
        }
    }
    /// <summary>
    /// Bookmark tab options; the parameterless constructor is kept so the model can be built by
    /// deserialization.
    /// </summary>
    public class PubOptionBookmarkModel
    {
        public BookmarkType BookmarkType { get; set; }

        public bool AddRootBookmark { get; set; }

        public string Placeholder { get; set; }

        public bool CollapseBookmark { get; set; }

        /// <summary>
        /// Only meaningful together with CollapseBookmark; the value is passed through without
        /// range checks.
        /// </summary>
        public int CollapseLevel { get; set; }

        public bool UsePubStructForBookmarks { get; set; }

        public bool MaintainOnlyBookmarksWithinSplit { get; set; }

        public string DocBookmarkFormat { get; set; }

        /// <summary>
        /// Carries the default format next to the current one so a client can restore it.
        /// </summary>
        public string DocBookmarkFormatDefault { get; set; }

        public bool IsChange { get; set; }

        public PubOptionBookmarkModel(BookmarkType bookmarkType,
            bool addRootBookmark,
            string placeholder,
            bool collapseBookmark,
            int collapseLevel,
            bool usePubStructForBookmarks,
            bool maintainOnlyBookmarksWithinSplit,
            string docBookmarkFormat,
            string docBookmarkFormatDefault)
        {
            BookmarkType = bookmarkType;
            AddRootBookmark = addRootBookmark;
            Placeholder = placeholder;
            CollapseBookmark = collapseBookmark;
            CollapseLevel = collapseLevel;
            UsePubStructForBookmarks = usePubStructForBookmarks;
            MaintainOnlyBookmarksWithinSplit = maintainOnlyBookmarksWithinSplit;
            DocBookmarkFormat = docBookmarkFormat;
            DocBookmarkFormatDefault = docBookmarkFormatDefault;
        }

        public PubOptionBookmarkModel() { }
    }
    /// <summary>
    /// Common Publication Options
    /// </summary>
    public class PubOptionCommonModel
    {
        /// <summary>
        /// If true, an overall publication table of content groups at the beginning of the publication, otherwise, table of content is grouped by volume/splits.
        /// </summary>
        public bool NeesOverallTOC { get; set; }

        /// <summary>
        /// Dictionary of DMS properties to be added to table (e.g XML) phantom TOC document.
        /// </summary>
        /// <remarks>A SortedList object represents a collection of key/value pairs that are sorted by 
        /// the keys and are accessible by key and by index.
        /// </remarks>
        public SortedList TableDMSProperties { get; set; }

        /// <summary>
        /// Dictionary of DMS properties to be added to table (e.g PDF) phantom TOC document.
        /// </summary>
        /// <remarks>A SortedList object represents a collection of key/value pairs that are sorted by 
        /// the keys and are accessible by key and by index.
        /// </remarks>
        public SortedList TablePDFProperties { get; set; }

        /// <summary>
        /// Gets or sets the DMS properties being defined on the DMS volume in the publication ''Common'' tab of the ''Publication Properties''. 
        /// </summary>
        /// <value>A SortedList of publication specific volume DMS properties and values.</value>
        /// <remarks>
        /// <para>A SortedList object represents a collection of key/value pairs that are sorted by the keys and are accessible by key and by index.</para>
        /// </remarks>
        public SortedList VolDMSProperties { get; set; }

        /// <summary>
        /// Gets or sets the PDF properties being defined on the PDF volume in the publication ''Common'' tab of the ''Publication Properties''. 
        /// </summary>
        /// <value>A SortedList of publication specific PDF DMS properties and values.</value>
        /// <remarks>
        /// <para>A SortedList object represents a collection of key/value pairs that are sorted by the keys and are accessible by key and by index.</para>
        /// </remarks>
        public SortedList VolPDFProperties { get; set; }

        /// <summary>
        /// Copied unchanged from the publication options.
        /// </summary>
        public string Region { get; set; }

        public string DTDVersion { get; set; }

        /// <summary>
        /// The version to be assigned to this publication
        /// </summary>
        public string ICHVersion { get; set; }

        /// <summary>
        /// Extra pages a volume may hold beyond the volume size before it counts as exceeded; see
        /// the volume icon rules in PublicationNodeModel.
        /// </summary>
        public int Threshold { get; set; }

        /// <summary>
        /// Gets or sets whether the ICH metadata is enabled for publication
        /// </summary>
        /// <value>
        /// <c>true</c> if disabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisablePubICHMetadata { get; set; }
        public bool IsDisablePubRegionalMetadata { get; set; }

        /// <summary>
        /// Parameterless constructor kept for model binding; all values stay at their defaults.
        /// </summary>
        public PubOptionCommonModel()
        { }

        /// <summary>
        /// The four SortedList properties are assigned by reference, so edits made through this
        /// model reach the IPubOptions lists.
        /// </summary>
        public PubOptionCommonModel(IPubOptions pubOptions)
        {
            this.NeesOverallTOC = pubOptions.NeesOverallTOC;
            this.TableDMSProperties = pubOptions.TableDMSProperties;
            this.TablePDFProperties = pubOptions.TablePDFProperties;
            this.VolDMSProperties = pubOptions.VolDMSProperties;
            this.VolPDFProperties = pubOptions.VolPDFProperties;
            this.Region = pubOptions.Region;
            this.DTDVersion = pubOptions.DTDVersion;
            this.ICHVersion = pubOptions.IchVersion;
            this.Threshold = pubOptions.Threshold;
            this.IsDisablePubICHMetadata = pubOptions.IsDisablePubICHMetadata;
            // The source property name differs: IsDisableRegionalMetadata maps to
            // IsDisablePubRegionalMetadata.
            this.IsDisablePubRegionalMetadata = pubOptions.IsDisableRegionalMetadata;
        }

    }
}
