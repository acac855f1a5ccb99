/*
 * Settable fields only: the leaf row's values, the DMS content picked for it, and flags for how
 * the file and its name are treated.
 */
using VELTATIA.TRS.API.Core.Models;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// A leaf as a client creates or updates it: the leaf row's fields plus how its file and title are to be handled.
    /// </summary>
    public class EctdLeafNodeModel
    {
        /// <summary>
        /// FolderNodeKey is the one key that is not nullable; an unset value reads as 0, whereas
        /// the other keys read as null.
        /// </summary>
        public long FolderNodeKey { get; set; }
        public long? SubmissionKey { get; set; }
        public string Title { get; set; }
        public double? SortOrder { get; set; }
        public long? DmsRenditionKey { get; set; }
        public string Checksum { get; set; }
        public string LeafId { get; set; }
        public string Operation { get; set; }
        public string ModifiedFile { get; set; }
        public string XlinkHref { get; set; }
        public long? LifecycleOrigin { get; set; }
        public long? LeafNodeStatus { get; set; }
        public long? ReferenceLeafNodeKey { get; set; }
        public long? NodeGroupKey { get; set; }
        public long? LeafType { get; set; }
        public string FileTag { get; set; }
        public string SiteId { get; set; }
        public long? FileLocator { get; set; }
        public long? PropertyKey { get; set; }
        public string ApplicationVersion { get; set; }
        public string BindVersion { get; set; }
        public string LanguageCode { get; set; }
        public string CopyFolder { get; set; }
        /// <summary>
        /// dmsContent uses DmsContentModel from the core models, not DmsRenditionModel; it is null
        /// unless the client sends it.
        /// </summary>
        public DmsContentModel dmsContent { get; set; }
        /// <summary>
        /// These flags are plain bools, so any the client leaves out arrive as false.
        /// </summary>
        public bool IgnoreExistedFile { get; set; }
        public bool IgnoreUnderscores { get; set; }
        public bool EnableNamingCheck { get; set; }
        public bool IsInvalidFileType { get; set; }
        public bool IsPlaceholderLeaf { get; set; }
    }
}
