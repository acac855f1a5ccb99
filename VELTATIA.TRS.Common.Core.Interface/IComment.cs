/*
 * Comment contract that combines a WCF domain object with query methods. A comment has an author,
 * an assigned security object, the leaf node it belongs to and a parent key. Lists can be fetched
 * per user, application or submission, or as the children of another comment.
 */
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using System;
using System.Collections;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IComment : IIdObject, Common.Data.Interface.IWCFObject<global::VELTATIA.TRS.Common.Data.Domain.EctdComment>
    {
        long GetOpenCommmentStatusKey();
        IUser Author { get; set; }
        ISecurityObject AssignedUser { get; set; }
        long LeafNodeKey { get; set; }
        long ParentKey { get; set; }
        string Subject { get; set; }
        string Note { get; set; }        
        string AttachedFile { get; set; }
        long Status { get; set; }
        long Type { get; set; }
        DateTime CreationDate { get; set; }
        DateTime UpdatedDate { get; set; }        
        long AccessType { get; set; }
        long SequenceNumber { get; set; }
        object Tag { get; set; }
        /// <summary>
        /// Db2Object builds a comment from a DataRow, taking a Hashtable of users alongside the
        /// row.
        /// </summary>
        IComment Db2Object(System.Collections.Hashtable usertable, System.Data.DataRow row);
        CollectionBase GetCommentList(IUser user, bool combined, bool isDeleted);
        CollectionBase GetApplicationComments(IUser user, bool combined, long applicationkey);
        CollectionBase GetSubmissionComments(IUser user, bool combined, long submissionKey);
        /// <summary>
        /// Comments are also returned as a DataSet, either for the user or limited to one
        /// application key.
        /// </summary>
        System.Data.DataSet GetAllCommentsDataSet(IUser user, bool combined);
        System.Data.DataSet GetAllCommentsDataSet(IUser user, bool combined, long appId);
        CollectionBase GetChildComments(IComment parentComment);
        IComment[] GetComments(ILeafObject leaf);
        void ResetOpenCommentStatusKey();
        void UnDeleteDb();
    }
}
