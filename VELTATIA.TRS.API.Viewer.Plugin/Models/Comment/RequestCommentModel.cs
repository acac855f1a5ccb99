namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Comment
{
    /// <summary>
    /// The dossier a comment route works on, with the filters of the comment tree and the document
    /// (leaf ID, sequence, module, section path) a new comment is put on.
    /// </summary>
    public class RequestCommentModel
    {
        public long DossierKey { get; set; }
        public string DossierType { get; set; }
        public long CommentId { get; set; }
        /// <summary>
        /// True: the comments of this dossier; false: the comments assigned to the user in any
        /// dossier.
        /// </summary>
        public bool isCmttCurrentApp { get; set; }
        public bool isShowClosedCmt { get; set; }
        /// <summary>
        /// The leaf ID of the document.
        /// </summary>
        public string LeafInfo { get; set; }
        public string SequenceNumber { get; set; }
        public string Module { get; set; }
        public string SectionPath { get; set; }
        public string ActionType { get; set; }
    }
}
