/*
 * Copies a stored comment into a flat model for the client, field by field, keeping only the names
 * of the author and the assigned user.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// A comment as the client lists it, taken from the stored comment; the author and the
    /// assigned user or group are given by name.
    /// </summary>
    public class TrsCommentModel
    {
        public long ID { get; set; }
        public long LeafNodeKey { get; set; }
        public long ParentKey { get; set; }
        public string Subject { get; set; }
        public string Note { get; set; }
        public string AttachedFile { get; set; }
        public long Status { get; set; }
        public long Type { get; set; }
        public long AccessType { get; set; }
        public long SequenceNumber { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public string Author { get; set; }
        public string AssignedTo { get; set; }
        public string Module { get; set; }
        public long ApplicationId { get; set; }

        /// <summary>
        /// Every property is copied from the comment except Module and ApplicationId, which keep
        /// their defaults (null and 0) unless a caller sets them afterwards.
        /// </summary>
        public TrsCommentModel(IComment comment)
        {
            ID = comment.ID;
            LeafNodeKey = comment.LeafNodeKey;
            ParentKey = comment.ParentKey;
            Subject = comment.Subject;
            Note = comment.Note;
            AttachedFile = comment.AttachedFile;
            Status = comment.Status;
            Type = comment.Type;
            AccessType = comment.AccessType;
            SequenceNumber = comment.SequenceNumber;
            CreationDate = comment.CreationDate;
            UpdatedDate = comment.UpdatedDate;
            // A comment with no author or no assigned user gives null here rather than throwing,
            // thanks to the null-conditional access.
            Author = comment.Author?.Name;
            AssignedTo = comment.AssignedUser?.Name;
        }
    }
}
