/*
 * Three shapes for a review list. MyReviewDbModel is the row per comment, with its assignee,
 * numeric status, creation time, application and submission. MyReviewViewModel exposes the comment
 * as Key, with a text Status. MyReviewPrivilegeApplication holds a privilege flag for each
 * application and submission pair. Nothing here maps one shape to another.
 */
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets
{
    public class MyReviewViewModel
    {
        public long Key { get; set; }
        public string Subject { get; set; }
        public string Documment { get; set; }
        public string Status { get; set; }
        public long ApplicationKey { get; set; }
        public string ApplicationName { get; set; }
        public string SequenceNumber { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    public class MyReviewDbModel
    {
        public long CommentKey { get; set; }
        public string Subject { get; set; }
        public string Documment { get; set; }
        public long AssignedUserKey { get; set; }
        /// <summary>
        /// Status is an int in this row but a string in the view row, so a conversion is needed
        /// between them.
        /// </summary>
        public int CommentStatus { get; set; }
        public DateTime CreationDate { get; set; }
        public long ApplicationKey { get; set; }
        public string ApplicationName { get; set; }
        public string SequenceNumber { get; set; }
        public long SubmissionKey { get; set; }
    }

    /// <summary>
    /// Keyed by both application and submission, so one application can carry a different flag for
    /// each of its submissions.
    /// </summary>
    public class MyReviewPrivilegeApplication
    {
        public long ApplicationKey { get; set; }
        public long SubmissionKey { get; set; }
        public bool HasPrivilege { get; set; }
    }
}
