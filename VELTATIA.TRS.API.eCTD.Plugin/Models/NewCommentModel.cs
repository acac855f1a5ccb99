/*
 * Request to add or edit a comment on a leaf node. It carries the subject, note, reply, numeric
 * status, type and access type, user, group and parent. IsModify with CommentKey refers to an
 * existing comment. Three IsChange flags each pair with old and new values for status, type and
 * note. IsSendEmail is a further switch.
 */
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class NewCommentModel
    {
        public string? ProcessType { get; set; }

        public string? Subject { get; set; }

        public string? Note { get; set; }

        public string? Reply { get; set; }

        /// <summary>
        /// Status, Type and AccessType are numbers here, while OldStatus, NewStatus and the other
        /// change fields are strings.
        /// </summary>
        public long Status { get; set; } = 0;

        public long Type { get; set; } = 0;

        public long AccessType { get; set; } = 0;

        public long UserId { get; set; }

        public long GroupId { get; set; }

        public long LeafNodeKey { get; set; } = 0;

        public long ParentKey { get; set; } = 0;
        /// <summary>
        /// CommentKey starts at zero, so an edit request must set it together with IsModify.
        /// </summary>
        public bool IsModify { get; set; } = false;
        public long CommentKey { get; set; } = 0;

        /// <summary>
        /// Each IsChange flag has its own Old and New pair. Setting a flag does not fill its
        /// values.
        /// </summary>
        public bool IsChangeStatus { get; set; } = false;
        public string? OldStatus { get; set; }
        public string? NewStatus { get; set; }

        public bool IsChangeType { get; set; } = false;
        public string? OldType { get; set; }
        public string? NewType { get; set; }

        public bool IsChangeNote { get; set; } = false;
        public string? OldNote { get; set; }
        public string? NewNote { get; set; }
        public bool IsSendEmail { get; set; } = false;

    }
}
