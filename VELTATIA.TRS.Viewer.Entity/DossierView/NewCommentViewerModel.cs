/*
 * Carries one comment on a dossier node: who wrote it and who it is assigned to, which dossier,
 * leaf, section and template node it sits on, its text and attachment, and its state and dates.
 */
using System;

namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    public class NewCommentViewerModel
    {
        public long CommentKey { get; set; }
        public long UserKey { get; set; }
        public long AssignedUserKey { get; set; }
        public long DossierKey { get; set; }
        public string LeafId { get; set; }
        public long LeafNodeKey { get; set; }
        public string SectionPath { get; set; }
        public long ParentKey { get; set; }
        public string Subject { get; set; }
        public string Note { get; set; }
        public string AttachedFile { get; set; }
        /// <summary>
        /// Status, Type, AccessType and IsDeleted are all plain long numbers, not enums or bools.
        /// </summary>
        public long Status { get; set; }
        public long Type { get; set; }


        public DateTime CreationDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public long AccessType { get; set; }
        public string SequenceNumber { get; set; }
        /// <summary>
        /// Untyped slot, so a reader must cast it back to whatever type the writer stored.
        /// </summary>
        public Object Tag { get; set; }
        public long IsDeleted { get; set; }
        public string TemplateNodeId { get; set; }
        public string ParentTemplateNodeId { get; set; }
        public string NodeName { get; set; }
        public string NodeType { get; set; }
        public long SubmissionKey { get; set; }
    }
}
