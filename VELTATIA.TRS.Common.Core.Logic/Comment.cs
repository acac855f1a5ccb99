/*
 * Wraps one EctdComment row and also serves as the loader and writer for comments. Most properties
 * read and write DataModel directly, and nullable columns read back as 0 or DateTime.MinValue. The
 * injected factories supply the repository, new comment instances, users and custom statuses. The
 * list methods pass the caller's user ID to a repository query and turn the first table's rows
 * into comments, with authors looked up in a user table built once per call. The insert, update
 * and delete methods all work from ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// A comment on a leaf: one ectd_comment row. Author and assigned user are resolved through a
    /// table of users and groups by key; the sequence number comes with the rows that join the
    /// submission.
    /// </summary>
    public class Comment : IdObject, IComment
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IDBCommentRepository _dbCommentRepository;
        /// <summary>
        /// A value of -1 means the key has not been read yet. A value of 0 means the lookup found
        /// no matching status, and that 0 is cached too.
        /// </summary>
        private long _openCommentStatusKey = -1;

        [Dependency]
        public Func<IDBCommentRepository> GetDBCommentRepository { get; set; }

        [Dependency]
        public Func<IComment> CreateComment { get; set; }

        [Dependency]
        public Func<IUser> CreateTrsUser { get; set; }

        [Dependency]
        public Func<ICustomStatus> CreateCustomStatus { get; set; }

        protected IDBCommentRepository DBCommentRepository
        {
            get
            {
                // The repository is created on first use and reused until Dispose. This returns
                // null if no factory was injected.
                if (_dbCommentRepository == null && GetDBCommentRepository != null)
                    _dbCommentRepository = GetDBCommentRepository();
                return _dbCommentRepository;
            }
        }

        public EctdComment DataModel { get; set; } = new EctdComment();

        public override long ID { get => DataModel.CommentKey; set => DataModel.CommentKey = value; }
        public IUser Author { get; set; }
        public ISecurityObject AssignedUser { get; set; }
        public long LeafNodeKey { get => DataModel.LeafNodeKey; set => DataModel.LeafNodeKey = value; }
        /// <summary>
        /// A null column reads as 0, so a stored 0 and a missing parent look the same.
        /// </summary>
        public long ParentKey { get => DataModel.ParentKey ?? 0; set => DataModel.ParentKey = value; }
        public string Subject { get => DataModel.Subject; set => DataModel.Subject = value; }
        public string Note { get => DataModel.Note; set => DataModel.Note = value; }
        public string AttachedFile { get => DataModel.AttachedFile; set => DataModel.AttachedFile = value; }
        public long Status { get => DataModel.CommentStatus ?? 0; set => DataModel.CommentStatus = value; }
        public long Type { get => DataModel.CommentType ?? 0; set => DataModel.CommentType = value; }
        public DateTime CreationDate { get => DataModel.CreationDate ?? DateTime.MinValue; set => DataModel.CreationDate = value; }
        public DateTime UpdatedDate { get => DataModel.UpdatedDate ?? DateTime.MinValue; set => DataModel.UpdatedDate = value; }
        public long AccessType { get => DataModel.AccessType ?? 0; set => DataModel.AccessType = value; }
        /// <summary>
        /// This is not part of DataModel. Only Db2Object sets it, and InsertDb and UpdateDb never
        /// write it.
        /// </summary>
        public long SequenceNumber { get; set; }
        public object Tag { get; set; }

        /// <summary>
        /// The key of the "Open" comment status, read once and kept until reset.
        /// </summary>
        public long GetOpenCommmentStatusKey()
        {
            // Example: on the first call the field is -1, so the status is queried. If "Open" is
            // missing the field becomes 0, and later calls skip the query until
            // ResetOpenCommentStatusKey sets it back to -1.
            if (_openCommentStatusKey < 0)
                _openCommentStatusKey = CreateCustomStatus().GetCustomStatus("Open", "Comment Status")?.ID ?? 0;
            return _openCommentStatusKey;
        }

        public void ResetOpenCommentStatusKey()
        {
            _openCommentStatusKey = -1;
        }

        #region DB Methods

        public EctdComment Data2Object(DataRow row)
        {
            try
            {
                // If conversion fails, the error is logged and null is returned instead of
                // throwing.
                return row.ConvertToModel<EctdComment>();
            }
            catch (Exception ex)
            {
                Log.Error("Data2Object throws exception", ex);
                return null;
            }
        }

        public IComment Db2Object(Hashtable usertable, DataRow row)
        {
            // The result is a fresh instance from the factory, so this object only acts as the
            // loader.
            IComment comment = CreateComment();
            comment.DataModel = Data2Object(row);
            // Rows without this column, or with DBNull in it, leave SequenceNumber at its default
            // of 0.
            if (row.Table.Columns.Contains("sequencenumber") && row["sequencenumber"] != DBNull.Value)
                comment.SequenceNumber = Convert.ToInt64(row["sequencenumber"]);
            if (usertable != null)
            {
                // A key missing from the table, or an entry of another type, leaves Author null.
                // The same applies to AssignedUser below.
                if (comment.DataModel.UserKey.HasValue)
                    comment.Author = usertable[comment.DataModel.UserKey.Value] as IUser;
                if (comment.DataModel.AssignedUserKey.HasValue)
                    comment.AssignedUser = usertable[comment.DataModel.AssignedUserKey.Value] as ISecurityObject;
            }
            return comment;
        }

        public void InsertDb()
        {
            // The resolved Author's ID takes priority. Without an Author, any key already in
            // DataModel is kept.
            DataModel.UserKey = Author?.ID ?? DataModel.UserKey;
            DataModel.AssignedUserKey = AssignedUser?.ID ?? DataModel.AssignedUserKey;
            // Every new row starts out not deleted.
            DataModel.IsDeleted = 0;
            // A null key returned by AddNew leaves ID at 0.
            ID = DBCommentRepository.AddNew(DataModel) ?? 0;
        }

        /// <summary>
        /// Writes the comment's text, status, type and assignment over the stored row.
        /// </summary>
        public void UpdateDb()
        {
            // If no stored row has this ID, the in-memory DataModel is written instead. Only the
            // fields below are copied, so author, leaf, parent and dates are not changed on a
            // found row.
            EctdComment stored = DBCommentRepository.Find(ID) ?? DataModel;
            stored.Subject = Subject;
            stored.Note = Note;
            stored.AttachedFile = AttachedFile;
            stored.CommentStatus = DataModel.CommentStatus;
            stored.CommentType = DataModel.CommentType;
            stored.AccessType = DataModel.AccessType;
            stored.AssignedUserKey = AssignedUser?.ID ?? DataModel.AssignedUserKey;
            DBCommentRepository.Update(stored);
        }

        public void DeleteDb()
        {
            // Only ID is sent to the repository. The rest of DataModel is ignored here and in
            // UnDeleteDb.
            DBCommentRepository.Delete(ID);
        }

        public void UnDeleteDb()
        {
            DBCommentRepository.UnDeleteComment(ID);
        }

        #endregion

        /// <summary>
        /// Users and groups by key, to resolve authors and assignments.
        /// </summary>
        protected virtual Hashtable GetUserTable()
        {
            Hashtable usertable = new Hashtable();
            // Entries are keyed by user ID, and a repeated ID keeps the last user seen.
            foreach (IUser user in CreateTrsUser().GetUsers(false))
                usertable[user.ID] = user;
            return usertable;
        }

        protected CommentCollection ToCollection(DataSet ds)
        {
            CommentCollection comments = new CommentCollection();
            // A null DataSet or one with no tables gives an empty collection, and the user table
            // is never built. Only Tables[0] is read.
            if ((ds?.Tables.Count ?? 0) == 0)
                return comments;
            // One table per call is shared by all rows, so users are fetched once rather than once
            // per comment.
            Hashtable usertable = GetUserTable();
            foreach (DataRow row in ds.Tables[0].Rows)
                comments.Add(Db2Object(usertable, row));
            return comments;
        }

        public CollectionBase GetCommentList(IUser user, bool combined, bool isDeleted)
        {
            // The comment queries here all pass the caller's ID, a fixed true and the combined
            // flag.
            return ToCollection(DBCommentRepository.GetComments(user.ID, true, combined, isDeleted));
        }

        public CollectionBase GetApplicationComments(IUser user, bool combined, long applicationkey)
        {
            return ToCollection(DBCommentRepository.GetCommentsForApplication(user.ID, true, combined, applicationkey));
        }

        public CollectionBase GetSubmissionComments(IUser user, bool combined, long submissionKey)
        {
            return ToCollection(DBCommentRepository.GetCommentsForSubmission(user.ID, true, combined, submissionKey));
        }

        /// <summary>
        /// Returns the raw DataSet, so no comment objects are built and no authors are resolved.
        /// </summary>
        public DataSet GetAllCommentsDataSet(IUser user, bool combined)
        {
            return DBCommentRepository.GetCommentsWith3Params(user.ID, true, combined);
        }

        public DataSet GetAllCommentsDataSet(IUser user, bool combined, long appId)
        {
            return DBCommentRepository.GetCommentsForApplication(user.ID, true, combined, appId);
        }

        public CollectionBase GetChildComments(IComment parentComment)
        {
            return ToCollection(DBCommentRepository.GetCommentsByParent(parentComment.ID));
        }

        public IComment[] GetComments(ILeafObject leaf)
        {
            List<IComment> comments = new List<IComment>();
            foreach (IComment comment in ToCollection(DBCommentRepository.GetCommentsByLeafNodeKey(leaf.ID)))
                comments.Add(comment);
            // Returns an empty array when the leaf has no comments.
            return comments.ToArray();
        }

        public override void Dispose()
        {
            // Only a repository that was actually created is disposed. The factories are then
            // cleared, so the object cannot fetch a new repository or create comments afterwards.
            _dbCommentRepository?.Dispose();
            _dbCommentRepository = null;
            GetDBCommentRepository = null;
            CreateComment = null;
            CreateTrsUser = null;
            CreateCustomStatus = null;
        }
    }
}
