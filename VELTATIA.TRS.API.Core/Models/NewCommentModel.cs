/*
 * Request data for creating or modifying a comment. It carries subject, note and reply text;
 * numeric status, type and access codes; and the user, group, leaf node and parent keys. It also
 * has IsModify with a CommentKey, and an email region that pairs old and new status, type and note
 * with change flags and IsSendEmail.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class NewCommentModel
    {      
        public string ProcessType { get; set; }
        public string Subject { get; set; }
        public string Note { get; set; }
        public string Reply { get; set; }
        public long Status { get; set; }
        public long Type { get; set; }
        public long AccessType { get; set; }
        public long UserId { get; set; }
        public long GroupId { get; set; }
        public long LeafNodeKey { get; set; }
        public long ParentKey { get; set; }
        public bool IsModify { get; set; }
        public long CommentKey { get; set; }

        #region Properties For Email
        public bool IsChangeStatus { get; set; }       
        public string OldStatus { get; set; }
        public string NewStatus { get; set; }
        public bool IsChangeType { get; set; }
        public string OldType { get; set; }
        public string NewType { get; set; }
        public bool IsChangeNote { get; set; }
        public string OldNote { get; set; }
        public string NewNote { get; set; }
        public bool IsSendEmail { get; set; }
        #endregion
    }
}
