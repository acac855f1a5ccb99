namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Comment
{
    /// <summary>
    /// HistoryType is a CommentAuditTrailSubjectType name; HistoryObjectId the key of that object
    /// (the comment key for "Comment").
    /// </summary>
    public class GetHistoryCommentModel
    {
        public long DossierKey { get; set; }
        public long HistoryObjectId { get; set; }
        public string HistoryType { get; set; }
        public string Version { get; set; }
        public string Region { get; set; }
    }
}
