/*
 * Settable fields only, giving a folder's keys, titles and the kinds of content it may hold.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// A folder of a submission with what it may hold, as the client edits it.
    /// </summary>
    public class FolderObjectModel
    {
        public long ID { get; set; }
        public long ParentID { get; set; }
        public long NodeGroupKey { get; set; }
        public long SubmissionKey { get; set; }
        /// <summary>
        /// NodeGroup and NodeGroupKey are both settable; nothing keeps the object's key equal to
        /// NodeGroupKey.
        /// </summary>
        public NodeGroup NodeGroup { get; set; }
        public string TemplateNodeID { get; set; }
        public string Title { get; set; }
        public string FullTitle { get; set; }
        public string ExtendedTitle { get; set; }
        public string OriginalTitle { get; set; }
        public string AlternateTitle { get; set; }
        public string Name { get; set; }
        public string LeafPath { get; set; }
        public string FolderNodeStatus { get; set; }
        /// <summary>
        /// FolderType is a string here but the FolderType enum on FolderNode, so moving values
        /// between the two needs a parse or a name lookup.
        /// </summary>
        public string FolderType { get; set; }
        public string Module { get; set; }
        /// <summary>
        /// All Can flags are plain bools and default to false when not sent.
        /// </summary>
        public bool CanHaveLeaf { get; set; }
        public bool CanHaveElneren { get; set; }
        public bool CanHaveNodeExtension { get; set; }
        public bool CanHaveLabel { get; set; }
        public bool Za32 { get; set; }
        public bool IsValidMetadataFolderName { get; set; }
        public bool IsSpecialParam { get; set; }
    }
}
