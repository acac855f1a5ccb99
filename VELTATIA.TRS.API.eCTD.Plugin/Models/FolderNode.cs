/*
 * Partial tree node deriving from ModelBase, carrying a folder's identity, titles, display flags
 * and lifecycle links. Child folders and leaves hang under Children, so a whole submission view
 * nests as one graph of ModelBase objects. Counts and flags such as HasLeaf, LeafCount and
 * IsLoaded are plain values that whoever builds the tree must fill; nothing here computes them.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Tree node for one folder of a submission view, sent to the client as JSON beside LeafNode.
    /// </summary>
    public partial class FolderNode : ModelBase
    {
        /// <summary>
        /// Key is text while ParentId is a number, so matching a child to its parent means
        /// comparing across the two types.
        /// </summary>
        public string Key { get; set; }
        public long ParentId { get; set; }
        public long NodeGroupKey { get; set; }
        public long SubmissionKey { get; set; }
        public int SequenceNumber { get; set; }
        public string TemplateNodeID { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string FullTitle { get; set; }
        public string OriginalTitle { get; set; }
        public string ExtendedTitle { get; set; }
        public string SectionNumber { get; set; }
        public string FolderNodeStatus { get; set; }
        public string Module { get; set; }
        public string FolderPath { get; set; }
        public string FolderCountryName { get; set; }
        public string AutoRename { get; set; }
        public string AutoTitle { get; set; }
        /// <summary>
        /// SortOrder is nullable; a node without one has no value to order by, and that case needs
        /// handling when siblings are sorted.
        /// </summary>
        public double? SortOrder { get; set; }
        /// <summary>
        /// FolderType is the enum here, whereas FolderObjectModel holds it as a string.
        /// </summary>
        public FolderType FolderType { get; set; }
        public bool IsPrimaryNodeFolder { get; set; }
        public bool CanHaveLeaf { get; set; }
        public bool IsCurrent { get; set; }
        public bool IsLeaf { get; set; }
        public bool IsLoaded { get; set; }
        /// <summary>
        /// HasLeaf and LeafCount are set separately; nothing keeps HasLeaf equal to LeafCount being
        /// above zero.
        /// </summary>
        public bool HasLeaf { get; set; }
        public int LeafCount { get; set; }
        public bool OutDated { get; set; }
        public bool IsNodeExtensionFolder { get; set; }
        public bool IsShowCustomBlueColor { get; set; }
        public bool IsCustomDrawNode { get; set; }
        public bool Za32 { get; set; }
        public string FileTypeImage { get; set; }
        public string FileTag { get; set; }
        public string SiteId { get; set; }
        public ELNERENNodeType ElnerenNodeType { get; set; }
        /// <summary>
        /// The lists have no initializer, so CustomFolderTitle, LifeCycleRelations and Children
        /// stay null until assigned and must be null-checked before use.
        /// </summary>
        public IList<CustomFolderTitle> CustomFolderTitle { get; set; }
        public IList<LifeCycleRelation> LifeCycleRelations { get; set; }
        /// <summary>
        /// LockSection is null when no lock model is assigned.
        /// </summary>
        public LockSectionModel LockSection { get; set; }
        /// <summary>
        /// Typed as ModelBase so folder and leaf nodes can be mixed in one list.
        /// </summary>
        public IList<ModelBase> Children { get; set; }
    }
}
