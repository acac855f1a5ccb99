namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Comment
{
    /// <summary>
    /// A new comment, a reply (ParentKey set) or, with IsModify and CommentKey, the change of one.
    /// AccessType is a CommentAccessType: 2 assigns the comment to the group GroupId, 3 to the
    /// user UserId, 4 keeps it private to its author.
    /// </summary>
    public class NewCommentViewerInputModel
    {
        public long DossierKey { get; set; }
        public string DossierType { get; set; }
        public string LeafId { get; set; }
        public string SectionPath { get; set; }
        public string SequenceNumber { get; set; }
        public string Subject { get; set; }
        public string Note { get; set; }
        public long Status { get; set; }
        public long Type { get; set; }
        public long AccessType { get; set; }
        public long UserId { get; set; }
        public long GroupId { get; set; }
        public long ParentKey { get; set; }
        public bool IsModify { get; set; }
        public long CommentKey { get; set; }
        public bool IsSendEmail { get; set; }
    }
}
