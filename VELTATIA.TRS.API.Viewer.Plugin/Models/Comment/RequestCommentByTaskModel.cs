using System;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Comment
{
    /// <summary>
    /// The comment tree of a review task: the task's sequence and the time from its creation to its
    /// last change.
    /// </summary>
    public class RequestCommentByTaskModel
    {
        public long DossierKey { get; set; }
        public string DossierType { get; set; }
        public bool isCmttCurrentApp { get; set; }
        public bool isShowClosedCmt { get; set; }
        public string SequenceNumber { get; set; }
        public long TaskId { get; set; }
        public string StatusTask { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
}
