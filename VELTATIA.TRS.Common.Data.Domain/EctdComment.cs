using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Data.Domain
{
    [GeneratedCodeAttribute("EF.Reverse.POCO.Generator", "2.19.0.0")]
    public class EctdComment
    {
        public long CommentKey { get; set; }
        public long LeafNodeKey { get; set; }
        public long? SubmissionKey { get; set; }
        public string Subject { get; set; }
        public string Note { get; set; }
        public string AttachedFile { get; set; }
        public long? CommentStatus { get; set; }
        public long? CommentType { get; set; }
        public long? UserKey { get; set; }
        public long? AssignedUserKey { get; set; }
        public long? ParentKey { get; set; }
        public long? AccessType { get; set; }
        public long? IsDeleted { get; set; }
        public DateTime? CreationDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        
        public virtual ICollection<EctdCommenthistory> EctdCommenthistories { get; set; }
        public virtual EctdLeafnode EctdLeafnode { get; set; }
        public virtual EctdSubmission EctdSubmission { get; set; }
        
        public EctdComment()
        {
            IsDeleted = 0;
            EctdCommenthistories = new List<EctdCommenthistory>();
        }
    }
}
