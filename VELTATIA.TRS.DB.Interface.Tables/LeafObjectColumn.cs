/*
 * Column names for leaf rows, with FolderNodeKey, SubmissionKey, NodeGroupKey and DmsRenditionKey
 * strings that match those declared by the folder, node group and rendition column classes.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    /// <summary>
    /// Document Attachment
    /// </summary>
    public class LeafObjectColumn
    {
        public const string LeafNodeKey = "LeafNodeKey";
        public const string FolderNodeKey = "FolderNodeKey";
        public const string SubmissionKey = "SubmissionKey";
        public const string Title = "Title";
        public const string SortOrder = "SortOrder";
        public const string DmsRenditionKey = "DmsRenditionKey";

        /// <summary>
        /// Local file path
        /// </summary>
        public const string FileLocator = "FileLocator";
        public const string Checksum = "Checksum";
        /// <summary>
        /// The value ends in an uppercase ID, unlike the member name LeafId;
        /// ProcessLogColumn.LeafID uses the same string.
        /// </summary>
        public const string LeafId = "LeafID";
        public const string Operation = "Operation";
        public const string ModifiedFile = "ModifiedFile";
        public const string XlinkHref = "XlinkHref";
        public const string LifeCycleOrigin = "LifeCycleOrigin";
        public const string LeafNodeStatus = "LeafNodeStatus";
        /// <summary>
        /// ReferenceLeafNodeKey names a second leaf key column on the same row, distinct from
        /// LeafNodeKey.
        /// </summary>
        public const string ReferenceLeafNodeKey = "ReferenceLeafNodeKey";
        public const string NodeGroupKey = "NodeGroupKey";
        public const string LeafType = "LeafType";
        public const string FileTag = "FileTag";
        public const string SiteId = "SiteId";
        public const string PropertyKey = "PropertyKey";
        /// <summary>
        /// IsPrimaryLeaf parallels IsPrimaryFolderNode in FolderObjectColumn and IsPrimaryRendition
        /// in the rendition classes.
        /// </summary>
        public const string IsPrimaryLeaf = "IsPrimaryLeaf";
        public const string ReplacedByALC = "ReplacedByALC";
    }
}
