/*
 * Serves the viewer's review comments on the documents of a dossier. Every public route first
 * resolves the dossier through GetDossier, which yields null unless the signed-in user may open
 * it, and then works on the comment store through WithDossierDb, which opens one dossier database
 * access per call and disposes it afterwards. IsIntegration is worked out again on each route and
 * passed to every store call, because in-progress comments are keyed by submission and leaf node
 * instead of by dossier. Rows read back become CommentViewer objects through RowToComment;
 * Decorate adds names and labels to them, and BuildTree nests the replies. Each add, change,
 * delete or restore writes a history entry through AddHistory, which GetHistoryList later turns
 * into text through the localized resource strings.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using log4net;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Outline;
using VELTATIA.TRS.API.Viewer.Plugin.Helper;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Comment;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper;
using CommentStatusType = VELTATIA.TRS.DB.Interface.Tables.CommentStatusType;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.eCTDXPress.Service.Contract;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Util = VELTATIA.TRS.Viewer.Utilities.Util;
using DbParameter = VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter;
using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// The viewer's review comments on the documents of a dossier: the comment tree, saving,
    /// deleting and restoring comments with their history, and the notification mails to the
    /// assigned user or group. Every route works only on a dossier the signed-in user may open.
    /// </summary>
    public class CommentViewerBusiness : ViewerBaseBusiness
    {
        /// <summary>
        /// Used only to log a mail that could not be sent; all other failures are returned as null
        /// or as a result code.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(CommentViewerBusiness));

        /// <summary>
        /// Values of the StatusType column that GetCustomStatuses filters on; the first gives the
        /// status labels and the closed-status lookup, the second the type labels.
        /// </summary>
        private const string CommentStatus = "Comment Status";
        private const string CommentType = "Comment Type";
        /// <summary>
        /// Day, abbreviated month name, four-digit year and 24-hour time with seconds; used for
        /// history dates after they are converted to the user's time zone.
        /// </summary>
        private const string HistoryDateFormat = "dd-MMM-yyyy HH:mm:ss";

        /// <summary>
        /// Outcome of a comment action returned to the client with its message.
        /// </summary>
        private enum CommentResult
        {
            /// <summary>
            /// The results are sent as int (0, 1, 2). Normal means the comment action succeeded but
            /// its mail failed in SaveComment and DeleteComment; ResendEmail reports a mail failure
            /// as Error instead.
            /// </summary>
            Success,
            Normal,
            Error
        }

        /// <summary>
        /// Resolved from the container on every access, so methods that use it several times copy
        /// it into a local variable first.
        /// </summary>
        private IUserManagementService UserManagement => DIContainerAccess.Instance.Resolve<IUserManagementService>();

        #region Comments
        /// <summary>
        /// Adds a comment or reply, or changes one when IsModify is set. Returns null for invalid
        /// input, for a dossier the user may not open, or when the comment to change is missing,
        /// deleted or not visible to the user; throws when an insert gets no key. Otherwise returns
        /// { result, message, comment } with the decorated comment.
        /// </summary>
        public async Task<object> SaveComment(NewCommentViewerInputModel model, Dictionary<string, string> resources)
        {
            // InputIsValid also guarantees a non-blank Subject, so the Trim below cannot fail on
            // null.
            if (!InputIsValid(model))
            {
                return null;
            }
            var dossier = GetDossier(model.DossierKey);
            if (dossier == null)
            {
                return null;
            }

            // Read once here; the same flag decides the in-progress keys, every store call and the
            // history table.
            bool isIntegration = IsIntegration(dossier);
            // Creation and update dates are both set to now, and AttachedFile is always "none".
            // The assignee key comes from AssignedKey, so a private comment is assigned to its own
            // author.
            var comment = new NewCommentViewerModel
            {
                CommentKey = model.CommentKey,
                DossierKey = model.DossierKey,
                LeafId = model.LeafId,
                SectionPath = model.SectionPath,
                SequenceNumber = model.SequenceNumber,
                Subject = model.Subject.Trim(),
                Note = model.Note,
                AttachedFile = "none",
                Status = model.Status,
                Type = model.Type,
                UserKey = CurrentUser.ID,
                AssignedUserKey = AssignedKey(model),
                ParentKey = model.ParentKey,
                AccessType = model.AccessType,
                CreationDate = DateTime.Now,
                UpdatedDate = DateTime.Now
            };
            if (isIntegration)
            {
                // An in-progress comment is kept (and read back) by the submission and leaf node of its document.
                SetInProgressKeys(comment, dossier.Name);
            }

            // The whole add or change runs on one database access. A null returned inside means
            // nothing is reported as saved.
            CommentViewer saved = WithDossierDb(db =>
            {
                // Any user who can see the comment may change it, not only its author. A zero key
                // or IsDeleted of 1 counts as not found.
                if (model.IsModify)
                {
                    var old = db.GetComment(model.CommentKey, dossier.Stage, isIntegration);
                    if (old == null || old.CommentKey == 0 || old.IsDeleted == 1 || !IsDisplayComment(old, CurrentUser.ID))
                    {
                        return null;
                    }
                    // The update comes before the history entries. The old row was read first so
                    // that each changed field can be compared with its previous value.
                    db.UpdateComment(comment, dossier.Stage, isIntegration);
                    // Each changed field gets its own history entry, with the old and the new value.
                    if (old.Note != comment.Note)
                    {
                        // Four arguments fill Param0 to Param3 of the history entry: the field
                        // name, the old value, the new value and the document. A field that did
                        // not change gets no entry.
                        AddHistory(db, isIntegration, old.CommentKey, ActionType.Modify, "AuditTrail.Comment.Modified.4", "Note", old.Note, comment.Note, DocumentOf(old));
                    }
                    if (old.Status != comment.Status)
                    {
                        AddHistory(db, isIntegration, old.CommentKey, ActionType.Modify, "AuditTrail.Comment.Modified.4", "Status", old.Status.ToString(), comment.Status.ToString(), DocumentOf(old));
                    }
                    if (old.Type != comment.Type)
                    {
                        AddHistory(db, isIntegration, old.CommentKey, ActionType.Modify, "AuditTrail.Comment.Modified.4", "Type", old.Type.ToString(), comment.Type.ToString(), DocumentOf(old));
                    }
                    // Read again so the response shows the values as stored rather than the values
                    // as sent.
                    return db.GetComment(model.CommentKey, dossier.Stage, isIntegration);
                }

                // A key of zero or less means the insert failed; the exception leaves
                // WithDossierDb only after its finally block has disposed the access.
                long key = db.InsertComment(comment, dossier.Stage, isIntegration);
                if (key <= 0)
                {
                    throw new InvalidOperationException($"The comment '{comment.Subject}' of dossier {dossier.DossierKey} was not saved");
                }
                var added = db.GetComment(key, dossier.Stage, isIntegration);
                // A top comment (ParentKey 0) is logged as added, a reply as replied; both entries
                // carry the subject and the document.
                AddHistory(db, isIntegration, key, ActionType.Add, comment.ParentKey == 0 ? "AuditTrail.Comment.Added.2" : "AuditTrail.Comment.Replied.2", comment.Subject, DocumentOf(added));
                return added;
            });
            if (saved == null)
            {
                return null;
            }

            // No tooltip format and no time zone are given, so the dates in the response stay as
            // stored.
            var node = Decorate(new List<CommentViewer> { saved }, null, null).First();
            // When the mail fails, the saved comment is still returned, with Normal and the mail
            // error as the message.
            if (model.IsSendEmail)
            {
                string error = SendCommentMail(saved, saved.Subject, MailBody(dossier, saved, resources), resources);
                if (!string.IsNullOrEmpty(error))
                {
                    return await Task.FromResult<object>(new { result = (int)CommentResult.Normal, message = error, comment = node });
                }
            }
            // Resource returns the key itself when the resources lack it, so a message is always
            // present.
            string message = Resource(resources, model.IsModify ? "CommentBusiness.UpdateCommentSuccess" : "CommentBusiness.AddCommentSuccess");
            return await Task.FromResult<object>(new { result = (int)CommentResult.Success, message, comment = node });
        }

        /// <summary>
        /// The comments the user sees on the dossier (or, without IsCmttCurrentApp, those assigned
        /// to the user), as a tree of comments and replies; null when the dossier is not there or
        /// not the user's. A reply whose comment is not shown is not shown either.
        /// </summary>
        public async Task<List<CommentViewerNode>> RefreshTree(RefreshTreeOptions options)
        {
            var dossier = GetDossier(options.DossierKey);
            if (dossier == null)
            {
                return null;
            }
            // IsCmttCurrentApp is passed as the combined flag: true reads the dossier's comments,
            // false those assigned to the user.
            var comments = ReadComments(dossier, options.IsCmttCurrentApp, false);
            if (comments == null)
            {
                return null;
            }

            IEnumerable<CommentViewer> shown = comments;
            if (!options.IsShowClosedCmt)
            {
                // Collects the keys of the custom statuses whose name equals
                // CommentStatusType.Closed; comments with any of those status keys are hidden.
                var closed = GetCustomStatuses(CommentStatus).Where(s => s.Value == CommentStatusType.Closed).Select(s => s.Key).ToList();
                shown = shown.Where(c => !closed.Contains(c.Status));
            }
            if (!string.IsNullOrEmpty(options.SequenceNumber))
            {
                bool isIntegration = IsIntegration(dossier);
                // For an in-progress dossier, sequence numbers are compared after Util.Db2Long
                // conversion; for an archived one they are compared as exact text.
                shown = shown.Where(c => isIntegration ? Util.Db2Long(c.SequenceNumber) == Util.Db2Long(options.SequenceNumber) : c.SequenceNumber == options.SequenceNumber);
            }
            if (options.Task != null)
            {
                // Window of a task: only comments created at or after the task's creation are
                // kept. If the task was created at 09:00 and closed at 17:00, a comment from 12:00
                // stays and one from 18:00 is dropped.
                if (options.Task.CreateDate.HasValue)
                {
                    shown = shown.Where(c => c.CreationDate >= options.Task.CreateDate.Value);
                }
                // The upper bound applies only when the status is "Completed" or "Closed", in any
                // letter case; an open task keeps every later comment.
                bool ended = string.Equals(options.Task.Status, "Completed", StringComparison.OrdinalIgnoreCase) || string.Equals(options.Task.Status, "Closed", StringComparison.OrdinalIgnoreCase);
                if (ended && options.Task.ModifiedDate.HasValue)
                {
                    shown = shown.Where(c => c.CreationDate <= options.Task.ModifiedDate.Value);
                }
            }

            // Filtering happens before BuildTree, so a reply whose parent was filtered out has no
            // node to hang from and is dropped.
            return await Task.FromResult(BuildTree(Decorate(shown.ToList(), options.ToolTipFormat, options.TimeZoneId)));
        }

        /// <summary>
        /// Only the author deletes a comment; its replies go with it (and come back with it).
        /// </summary>
        public async Task<object> DeleteComment(long dossierKey, long commentId, Dictionary<string, string> resources)
        {
            // A missing or inaccessible dossier leaves comment null, which gives the same "not
            // found" answer as a missing comment.
            var dossier = GetDossier(dossierKey);
            CommentViewer comment = null;
            if (dossier != null)
            {
                bool isIntegration = IsIntegration(dossier);
                comment = WithDossierDb(db =>
                {
                    var found = db.GetComment(commentId, dossier.Stage, isIntegration);
                    // The checks short-circuit, so the store delete runs only when the comment
                    // exists, is not deleted, was written by the user and belongs to the dossier.
                    // A delete that affects no rows also counts as not found.
                    if (found == null || found.CommentKey == 0 || found.IsDeleted == 1 || found.UserKey != CurrentUser.ID || !InDossier(found, dossier)
                        || db.DeleteComment(commentId, dossier.Stage, isIntegration) <= 0)
                    {
                        return null;
                    }
                    // The history entry is written only after the delete succeeded.
                    AddHistory(db, isIntegration, commentId, ActionType.Delete, "AuditTrail.Comment.Deleted.2", found.Subject, DocumentOf(found));
                    return found;
                });
            }
            if (comment == null)
            {
                return await Task.FromResult<object>(new { result = (int)CommentResult.Error, message = Resource(resources, "CommentController.CommentNotFound") });
            }

            // The notice mail uses the formatted subject and the bare note as its body, not
            // MailBody, because the comment is gone.
            string subject = string.Format(Resource(resources, "CommentBusiness.SendEmailSubjectFormat"), comment.Subject);
            string error = SendCommentMail(comment, subject, comment.Note, resources);
            if (!string.IsNullOrEmpty(error))
            {
                // The delete stands; only the mail failure is reported, with Normal.
                return await Task.FromResult<object>(new { result = (int)CommentResult.Normal, message = string.Format(Resource(resources, "CommentBusiness.DeleteComment.SendMailFail"), error) });
            }
            return await Task.FromResult<object>(new { result = (int)CommentResult.Success, message = Resource(resources, "CommentBusiness.DeleteComment.Success") });
        }

        /// <summary>
        /// The deleted comments of the dossier the user sees; those of the user's own can be
        /// restored.
        /// </summary>
        public async Task<List<CommentViewerNode>> GetDeletedComments(long dossierKey, string dossierType)
        {
            var dossier = GetDossier(dossierKey);
            // The combined read with the deleted flag set returns the dossier's deleted comments.
            // A null dossier or a failed read gives an empty list, never null.
            var deleted = dossier == null ? null : ReadComments(dossier, true, true);
            var nodes = Decorate(deleted ?? new List<CommentViewer>(), null, null);
            // Only the author may restore a comment; RestoreComment checks this again.
            nodes.ForEach(n => n.IsRestoreable = n.UserKey == CurrentUser.ID);
            return await Task.FromResult(nodes);
        }

        /// <summary>
        /// Restores a deleted comment of the user's own with its deleted replies.
        /// </summary>
        public async Task<object> RestoreComment(long dossierKey, long commentId, Dictionary<string, string> resources)
        {
            var dossier = GetDossier(dossierKey);
            // Looks for the comment only among the deleted comments the user can read, so a live
            // comment or someone else's gives "not found".
            var deleted = dossier == null ? new List<CommentViewer>() : ReadComments(dossier, true, true) ?? new List<CommentViewer>();
            var comment = deleted.FirstOrDefault(c => c.CommentKey == commentId && c.UserKey == CurrentUser.ID);
            if (comment == null)
            {
                return await Task.FromResult<object>(new { result = (int)CommentResult.Error, message = Resource(resources, "CommentController.CommentNotFound") });
            }

            // Collects the comment and all its deleted descendants breadth-first. The list grows
            // while the index-based loop runs over it. For comment 10 with reply 11, and reply 12
            // to 11, the keys go [10], then [10, 11], then [10, 11, 12], and the loop stops at
            // index 3. The Contains check keeps a key from being added twice.
            var keys = new List<long> { commentId };
            for (int i = 0; i < keys.Count; i++)
            {
                keys.AddRange(deleted.Where(c => c.ParentKey == keys[i] && !keys.Contains(c.CommentKey)).Select(c => c.CommentKey));
            }
            bool isIntegration = IsIntegration(dossier);
            // All gathered keys are restored in one store call; one history entry is written, for
            // the top comment only.
            bool restored = WithDossierDb(db =>
            {
                bool done = db.RestoreComment(keys, dossier.Stage, isIntegration);
                if (done)
                {
                    AddHistory(db, isIntegration, commentId, ActionType.Enable, "AuditTrail.Comment.Restored.2", comment.Subject, DocumentOf(comment));
                }
                return done;
            });
            // A failed restore reports the same "not found" message as a missing comment; success
            // has an empty message.
            return await Task.FromResult<object>(new { result = (int)(restored ? CommentResult.Success : CommentResult.Error), message = restored ? string.Empty : Resource(resources, "CommentController.CommentNotFound") });
        }

        /// <summary>
        /// The document a new comment goes on, with the number of comments the user sees on it;
        /// null when the dossier is not there or not the user's.
        /// </summary>
        public async Task<object> GetLeafInfo(string leafInfo, long dossierKey, string sequenceNumber, string module, string dossierType, string sectionPath, string actionType)
        {
            var dossier = GetDossier(dossierKey);
            if (dossier == null)
            {
                return null;
            }
            // Counts the comments the user sees on this document. For an in-progress dossier,
            // OnDocument first looks up the document's submission and leaf node keys once.
            int comments = (ReadComments(dossier, true, false) ?? new List<CommentViewer>()).Count(OnDocument(dossier, leafInfo, sequenceNumber));
            return await Task.FromResult<object>(new
            {
                DossierKey = dossierKey,
                DossierName = dossier.Name,
                DossierType = dossierType,
                LeafId = leafInfo,
                SequenceNumber = sequenceNumber,
                Module = module,
                SectionPath = sectionPath,
                ActionType = actionType,
                Comments = comments
            });
        }

        /// <summary>
        /// One comment the user sees, with its replies; null when there is none.
        /// </summary>
        public async Task<CommentViewerNode> GetCommentInfo(CommentInfoRequestModel request, Dictionary<string, string> resources, string dossierType)
        {
            var dossier = GetDossier(request.DossierKey);
            // Reads every visible comment of the dossier; a null dossier or a failed read gives
            // null.
            var comments = dossier == null ? null : ReadComments(dossier, true, false);
            if (comments == null)
            {
                return null;
            }
            // The tooltip format comes from the resources and no time zone is applied. The search
            // runs over the built tree, so a reply whose parent is not visible cannot be found.
            var tree = BuildTree(Decorate(comments, resources.TryGetValue("CommentBusiness.CommentTooptip", out var format) ? format : null, null));
            return await Task.FromResult(Find(tree, request.CommentId));
        }

        /// <summary>
        /// The comments the user sees on one document of the dossier, oldest first.
        /// </summary>
        public List<CommentViewerNode> GetListCommentOfUser(long dossierKey, string leafInfo, string sequenceNumber, string dossierType)
        {
            var dossier = GetDossier(dossierKey);
            // With a null dossier the list is empty. IsIntegration treats null as archived, so
            // OnDocument then builds the plain leaf and sequence predicate without touching the
            // database.
            var comments = dossier == null ? new List<CommentViewer>() : ReadComments(dossier, true, false) ?? new List<CommentViewer>();
            // Returns a flat list sorted by creation date, not a tree: replies appear among the
            // comments.
            return Decorate(comments.Where(OnDocument(dossier, leafInfo, sequenceNumber)).OrderBy(c => c.CreationDate).ToList(), null, null);
        }
        #endregion

        #region History
        /// <summary>
        /// The history of a comment the user sees, in the user's time zone. Only comments have a
        /// history here; other subjects have none.
        /// </summary>
        public async Task<List<CommentAuditTrailDialogModel>> GetHistoryList(long dossierKey, long historyObjectId, CommentAuditTrailSubjectType type, string version, string region)
        {
            var result = new List<CommentAuditTrailDialogModel>();
            // The user's time zone is read once and applied to every entry.
            string timeZone = CurrentTimeZone();
            foreach (var history in ReadHistory(dossierKey, historyObjectId, type))
            {
                // An entry without an action date gets an empty date text; its action text comes
                // from HistoryText.
                result.Add(new CommentAuditTrailDialogModel
                {
                    ActionBy = history.UserName,
                    ActionDate = history.ActionDate.HasValue ? DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(history.ActionDate.Value, timeZone).ToString(HistoryDateFormat) : string.Empty,
                    Action = HistoryText(history)
                });
            }
            return await Task.FromResult(result);
        }

        public async Task<XmlDocument> ExportAsXml(long dossierKey, CommentAuditTrailSubjectType type, string historyObjectName, long historyObjectId, string version, string region)
        {
            XmlDocument doc = new XmlDocument();
            // Builds <Histories><Object> with a name and a type, followed by one History element
            // per entry holding datetime, user and action.
            doc.LoadXml("<Histories/>");
            XmlNode objectNode = doc.CreateElement("Object");
            doc.DocumentElement.AppendChild(objectNode);
            AppendText(doc, objectNode, "name", historyObjectName);
            // The enum name plus " History", for example "Comment History".
            AppendText(doc, objectNode, "type", type + " History");

            // Uses the same rows as the history dialog, so the dates are already in the user's
            // time zone and format.
            foreach (var history in await GetHistoryList(dossierKey, historyObjectId, type, version, region))
            {
                XmlNode historyNode = doc.CreateElement("History");
                objectNode.AppendChild(historyNode);
                AppendText(doc, historyNode, "datetime", history.ActionDate);
                AppendText(doc, historyNode, "user", history.ActionBy);
                AppendText(doc, historyNode, "action", history.Action);
            }

            // The declaration is added last and placed before the root element, ahead of the
            // content.
            XmlDeclaration declaration = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.InsertBefore(declaration, doc.DocumentElement);
            return doc;
        }

        private List<CommentHistory> ReadHistory(long dossierKey, long commentKey, CommentAuditTrailSubjectType type)
        {
            var histories = new List<CommentHistory>();
            // Only the Comment subject type has a history; any other type returns an empty list
            // without reading a dossier.
            var dossier = type == CommentAuditTrailSubjectType.Comment ? GetDossier(dossierKey) : null;
            if (dossier == null)
            {
                return histories;
            }
            bool isIntegration = IsIntegration(dossier);
            var table = WithDossierDb(db =>
            {
                var comment = db.GetComment(commentKey, dossier.Stage, isIntegration);
                // The history is read only for a comment the user may see in this dossier;
                // otherwise the table is null and the list stays empty.
                bool shown = comment != null && comment.CommentKey != 0 && InDossier(comment, dossier) && IsDisplayComment(comment, CurrentUser.ID);
                return shown ? db.GetHistory(commentKey, dossier.Stage, isIntegration) : null;
            });
            // Sorted by the numeric HistoryKey, so entries come in the order they were written.
            foreach (DataRow row in (table?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>()).OrderBy(r => Util.Db2Long(r["HistoryKey"].ToString())))
            {
                histories.Add(new CommentHistory
                {
                    HistoryKey = Util.Db2Long(row["HistoryKey"].ToString()),
                    CommentKey = commentKey,
                    ActionCode = Util.Db2Long(row["ActionCode"].ToString()),
                    UserName = row["UserName"].ToString(),
                    ActionDate = row["ActionDate"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row["ActionDate"]),
                    StringResourceId = row["StringResourceId"].ToString(),
                    Param0 = row["Param0"].ToString(),
                    Param1 = row["Param1"].ToString(),
                    Param2 = row["Param2"].ToString(),
                    Param3 = row["Param3"].ToString()
                });
            }
            return histories;
        }

        private string HistoryText(CommentHistory history)
        {
            // The entry's stored resource id selects the localized format; the four stored
            // parameters fill it.
            string format = ViewerLocalizer[history.StringResourceId].Value;
            try
            {
                // string.Format throws FormatException when the text refers to an argument past
                // the fourth or has unbalanced braces; the raw format text is then shown instead.
                return string.Format(format, history.Param0, history.Param1, history.Param2, history.Param3);
            }
            catch (FormatException)
            {
                return format;
            }
        }

        /// <summary>
        /// Up to four arguments are stored; ElementAtOrDefault leaves the missing ones null, and
        /// any beyond four are ignored. The action code is the numeric value of the ActionType.
        /// </summary>
        private void AddHistory(IDossierDBAccess db, bool isIntegration, long commentKey, ActionType action, string resourceId, params string[] arguments)
        {
            var history = new CommentHistory
            {
                CommentKey = commentKey,
                ActionCode = (long)action,
                UserName = CurrentUser.FullName,
                ActionDate = DateTime.Now,
                StringResourceId = resourceId,
                Param0 = arguments.ElementAtOrDefault(0),
                Param1 = arguments.ElementAtOrDefault(1),
                Param2 = arguments.ElementAtOrDefault(2),
                Param3 = arguments.ElementAtOrDefault(3)
            };
            if (isIntegration)
            {
                // An in-progress (eCTD) comment's entries go where the eCTD audit trail keeps them (ectd_commenthistory,
                // by spCommentHistoryInsert), apart from the archived comments' of the same numbers.
                DIContainerAccess.Instance.Resolve<IDBCommentHistoryRepository>().AddNew(new EctdCommenthistory
                {
                    CommentKey = commentKey, ActionCode = history.ActionCode, UserName = history.UserName, StringResourceId = resourceId,
                    Param0 = history.Param0, Param1 = history.Param1, Param2 = history.Param2, Param3 = history.Param3
                });
            }
            else
            {
                // An archived comment's entry goes through the same dossier access that made the
                // change.
                db.InsertCommentHistory(history);
            }
        }

        private static void AppendText(XmlDocument doc, XmlNode parent, string name, string text)
        {
            XmlNode node = doc.CreateElement(name);
            // A null text becomes an empty element; InnerText escapes any markup characters.
            node.InnerText = text ?? string.Empty;
            parent.AppendChild(node);
        }

        private string CurrentTimeZone()
        {
            var apiUserService = DIContainerAccess.Instance.Resolve<ApiUserService>();
            var apiLoginService = DIContainerAccess.Instance.Resolve<ApiLoginService>();
            // The time zone of the user signed in to the API.
            return apiUserService.GetCurrentTimeZoneUser(apiLoginService.User);
        }
        #endregion

        #region Users and notification
        /// <summary>
        /// The active users who may open the dossier (those a comment can be assigned to).
        /// </summary>
        public List<object> GetUsers(long dossierKey)
        {
            // Each user becomes an anonymous object with ID, Name, FullName and Email; a dossier
            // the caller may not open gives an empty list.
            return UsersOfDossier(dossierKey).Select(u => (object)new { u.ID, u.Name, u.FullName, u.Email }).ToList();
        }

        /// <summary>
        /// The groups of the users who may open the dossier.
        /// </summary>
        public List<object> GetGroups(long dossierKey)
        {
            // Looks up the groups of every user allowed on the dossier, leaves out groups whose
            // Status has bit 256 set, and keeps the first occurrence of each group ID.
            var userManagement = UserManagement;
            return UsersOfDossier(dossierKey)
                .SelectMany(u => userManagement.GetGroupofUser(u.ID) ?? new List<TrsVwrGroup>())
                .Where(g => (g.Status & 256) == 0)
                .GroupBy(g => g.ID)
                .Select(g => (object)new { g.First().ID, g.First().Name, g.First().Description })
                .ToList();
        }

        /// <summary>
        /// Sends the comment's mail again. Returns null when the dossier or comment is not
        /// reachable, Error with the message when the mail fails, and Success otherwise.
        /// </summary>
        public async Task<object> ResendEmail(NewCommentViewerInputModel model, Dictionary<string, string> resources)
        {
            var dossier = GetDossier(model.DossierKey);
            if (dossier == null)
            {
                return null;
            }
            bool isIntegration = IsIntegration(dossier);
            var comment = WithDossierDb(db => db.GetComment(model.CommentKey, dossier.Stage, isIntegration));
            // The same visibility checks as elsewhere, including that the comment belongs to this
            // dossier.
            if (comment == null || comment.CommentKey == 0 || comment.IsDeleted == 1 || !InDossier(comment, dossier) || !IsDisplayComment(comment, CurrentUser.ID))
            {
                return null;
            }
            string error = SendCommentMail(comment, comment.Subject, MailBody(dossier, comment, resources), resources);
            if (!string.IsNullOrEmpty(error))
            {
                return await Task.FromResult<object>(new { result = (int)CommentResult.Error, message = error });
            }
            return await Task.FromResult<object>(new { result = (int)CommentResult.Success, message = Resource(resources, "CommentBusiness.ReSendEmailSuccess") });
        }

        /// <summary>
        /// The notice of a comment for the users it is assigned to (the assigned user or the
        /// members of the assigned group, not its author); a public or private comment has none.
        /// </summary>
        public object CommentNotify(NewCommentViewerModel model, Dictionary<string, string> resources)
        {
            // Only assigned-user and group comments have receivers; public and private comments
            // give an empty list with the message.
            var receivers = new List<long>();
            if (model.AccessType == (long)CommentAccessType.AssignedUser)
            {
                receivers.Add(model.AssignedUserKey);
            }
            else if (model.AccessType == (long)CommentAccessType.Group)
            {
                receivers.AddRange((UserManagement.GetUserofGroup(model.AssignedUserKey) ?? new List<TrsVwrUser>()).Select(u => u.ID));
            }
            // Drops non-positive keys, the current user (who wrote the notice) and duplicates, for
            // instance a user listed twice in a group.
            receivers = receivers.Where(r => r > 0 && r != CurrentUser.ID).Distinct().ToList();
            // The format arguments are, in order: the author's full name, the subject, the
            // sequence number, and the leaf id or, without one, the section path.
            string message = string.Format(Resource(resources, "Notify.MainBodyFomat"), CurrentUser.FullName, model.Subject, model.SequenceNumber, model.LeafId ?? model.SectionPath);
            return new { receivers, message };
        }

        private List<TrsVwrUser> UsersOfDossier(long dossierKey)
        {
            var dossier = GetDossier(dossierKey);
            if (dossier == null)
            {
                return new List<TrsVwrUser>();
            }
            // Access is checked user by user, and each check opens and disposes its own ACL
            // access, so the cost grows with the number of users.
            return (UserManagement.GetAllUser(false) ?? new List<TrsVwrUser>()).Where(u => u.IsActivated && HasAccessRight(u.ID, dossier)).ToList();
        }

        /// <summary>
        /// Mails a comment to the user or the group members it is assigned to; a public or private
        /// comment is mailed to nobody. Returns the error text, empty when sent. Without the
        /// "SMTPServer" setting no mail is sent and the error says so.
        /// </summary>
        private string SendCommentMail(CommentViewer comment, string subject, string body, Dictionary<string, string> resources)
        {
            var recipients = new List<string>();
            var userManagement = UserManagement;
            if (comment.AccessType == (long)CommentAccessType.AssignedUser)
            {
                // GetUserGroup can return a user or a group; the as-cast yields null when the key
                // names no user, which is reported as the assigned user being deleted.
                var user = userManagement.GetUserGroup(comment.AssignedUserKey) as TrsVwrUser;
                if (user == null)
                {
                    return Resource(resources, "CommentBusiness.SendEmailError.AssignedUserDeleted");
                }
                recipients.Add(user.Email);
            }
            else if (comment.AccessType == (long)CommentAccessType.Group)
            {
                var group = userManagement.GetUserGroup(comment.AssignedUserKey) as TrsVwrGroup;
                if (group == null)
                {
                    return Resource(resources, "CommentBusiness.SendEmailError.AssignedGroupDeleted");
                }
                recipients.AddRange((userManagement.GetUserofGroup(group.ID) ?? new List<TrsVwrUser>()).Select(u => u.Email));
            }
            else
            {
                // Public and private comments are mailed to nobody, and the empty string reports
                // success.
                return string.Empty;
            }

            // Blank addresses and duplicates are removed, so a group whose members have no email
            // gives the no-address error.
            recipients = recipients.Where(e => !string.IsNullOrWhiteSpace(e)).Distinct().ToList();
            if (recipients.Count == 0)
            {
                // Uses the EmailNotAvailable key when the resources contain it; otherwise
                // EmailUnavailable, whose text, or the key itself, is returned.
                return Resource(resources, resources.ContainsKey("CommentBusiness.SendEmailError.EmailNotAvailable") ? "CommentBusiness.SendEmailError.EmailNotAvailable" : "CommentBusiness.SendEmailError.EmailUnavailable");
            }
            string smtpServer = ConfigurationManager.AppSettings["SMTPServer"];
            if (string.IsNullOrEmpty(smtpServer))
            {
                return Resource(resources, "CommentBusiness.SendEmailError.Config");
            }
            string sender = ConfigurationManager.AppSettings["SMTPSender"];
            // Without the SMTPSender setting, the current user's email is the sender; if that is
            // blank as well, nothing is sent.
            sender = string.IsNullOrWhiteSpace(sender) ? CurrentUser.Email : sender;
            if (string.IsNullOrWhiteSpace(sender))
            {
                return Resource(resources, "CommentBusiness.SendEmailError.CurrentEmailInvalid");
            }
            try
            {
                // The display name is the SendEmail.SystemName resource when present, otherwise
                // the current user's full name.
                string senderName = resources.TryGetValue("SendEmail.SystemName", out var systemName) ? systemName : CurrentUser.FullName;
                SendEmailHelper.SendEmail(smtpServer, sender, senderName, subject, body, new List<string>(), recipients, new List<string>(), ViewerLocalizer);
                return string.Empty;
            }
            catch (Exception ex)
            {
                // The exception is logged and its message is returned to the client instead of
                // being thrown.
                Log.Error($"The mail of comment {comment.CommentKey} was not sent", ex);
                return ex.Message;
            }
        }

        private static string MailBody(Dossier dossier, CommentViewer comment, Dictionary<string, string> resources)
        {
            // The heading is filled with the dossier name, the sequence number and the document;
            // the note follows it with no separator added.
            string head = string.Format(Resource(resources, "CommentBusiness.MainBodyFomat"), dossier.Name, comment.SequenceNumber, DocumentOf(comment));
            return head + comment.Note;
        }
        #endregion

        #region Helpers
        private static bool InputIsValid(NewCommentViewerInputModel model)
        {
            // Subject, status and type are always required; a status or type of 0 counts as not
            // chosen.
            if (model == null || string.IsNullOrWhiteSpace(model.Subject) || model.Status == 0 || model.Type == 0)
            {
                return false;
            }
            // Only a new top comment needs a note; replies and changes may have an empty note.
            if (model.ParentKey == 0 && !model.IsModify && string.IsNullOrWhiteSpace(model.Note))
            {
                return false;
            }
            // An assigned-user comment needs a user, and a group comment needs a group; these
            // become the assignee key in AssignedKey.
            if (model.AccessType == (long)CommentAccessType.AssignedUser && model.UserId == 0)
            {
                return false;
            }
            if (model.AccessType == (long)CommentAccessType.Group && model.GroupId == 0)
            {
                return false;
            }
            // Any access type outside CommentAccessType is rejected.
            return Enum.IsDefined(typeof(CommentAccessType), model.AccessType);
        }

        private long AssignedKey(NewCommentViewerInputModel model)
        {
            switch (model.AccessType)
            {
                // Private comments store their author as the assignee, so IsDisplayComment's
                // assignee check lets the author see them. Public and unknown types store 0.
                case (long)CommentAccessType.AssignedUser: return model.UserId;
                case (long)CommentAccessType.Group: return model.GroupId;
                case (long)CommentAccessType.AssignerCreator: return CurrentUser.ID;
                default: return 0;
            }
        }

        /// <summary>
        /// The dossier when it is there and the signed-in user may open it; null otherwise.
        /// </summary>
        private Dossier GetDossier(long dossierKey)
        {
            // Without a signed-in user or with a key of 0 or less, no database read is made.
            if (CurrentUser == null || dossierKey <= 0)
            {
                return null;
            }
            var dossier = WithDossierDb(db => db.GetDossier(dossierKey));
            // A dossier that exists but is not granted to the user is treated as missing, so
            // callers cannot tell the two cases apart.
            return dossier != null && HasAccessRight(CurrentUser.ID, dossier) ? dossier : null;
        }

        private static bool HasAccessRight(long userKey, Dossier dossier)
        {
            // A fresh ACL access is created for each check and disposed in the finally block, even
            // when the check throws.
            var aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object> { false });
            try
            {
                var granted = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object> { aclEntryDBAccess });
                // The user's granted access is gathered over all object types and then tested
                // against this dossier as a Dossier object.
                return granted.HasAccessRight(granted.GetUserGrantedAccess(userKey, (long)ObjectType.All, true), userKey, dossier, ObjectType.Dossier, true);
            }
            finally
            {
                (aclEntryDBAccess as IDisposable)?.Dispose();
            }
        }

        private static bool IsIntegration(Dossier dossier)
        {
            // Only an in-progress dossier with a connection is asked about integration mode; the
            // short-circuit skips the service call otherwise, and a null dossier gives false.
            return dossier?.Stage == DossierStage.InProgress && dossier.Connection != null
                && DIContainerAccess.Instance.ResolveFunc<IEctdXPressService, bool>(m => m.IsIntegrationMode(dossier.Connection));
        }

        private static T WithDossierDb<T>(Func<IDossierDBAccess, T> work)
        {
            // Each call gets its own access, disposed when the work returns or throws, so work
            // must return results that no longer need the access.
            var db = DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { false });
            try
            {
                return work(db);
            }
            finally
            {
                (db as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// The comments the user sees: of the dossier (combined) or assigned to the user; null when
        /// they could not be read.
        /// </summary>
        private List<CommentViewer> ReadComments(Dossier dossier, bool combined, bool deleted)
        {
            bool isIntegration = IsIntegration(dossier);
            // The user key, the combined flag, the stage, the integration flag and the dossier
            // name are passed to the store, which chooses the rows; the deleted flag selects the
            // query.
            var table = WithDossierDb(db => deleted
                ? db.GetDeletedComments(CurrentUser.ID, dossier.DossierKey, true, combined, dossier.Stage, isIntegration, dossier.Name)
                : db.GetComments(CurrentUser.ID, dossier.DossierKey, true, combined, dossier.Stage, isIntegration, dossier.Name, false));
            // A null table gives null, which callers treat differently from an empty list.
            return table?.Rows.Cast<DataRow>().Select(RowToComment).ToList();
        }

        private static CommentViewer RowToComment(DataRow row)
        {
            // A column missing from the result gives null, 0 or DateTime.MinValue, so the same
            // mapping serves every query shape; text values are trimmed.
            string Text(string column) => row.Table.Columns.Contains(column) ? row[column].ToString().Trim() : null;
            long Number(string column) => row.Table.Columns.Contains(column) ? Util.Db2Long(row[column].ToString()) : 0;
            DateTime Date(string column) => row.Table.Columns.Contains(column) && row[column] != DBNull.Value ? Convert.ToDateTime(row[column]) : DateTime.MinValue;
            return new CommentViewer
            {
                CommentKey = Number("CommentKey"),
                DossierKey = Number("DossierKey"),
                LeafId = Text("LeafId") ?? Text("XlinkHref"),
                LeafNodeKey = Number("LeafNodeKey"),
                SubmissionKey = Number("SubmissionKey"),
                SectionPath = Text("SectionPath"),
                SequenceNumber = Text("SequenceNumber"),
                Subject = Text("Subject"),
                Note = Text("Note"),
                AttachedFile = Text("AttachedFile"),
                Status = Number("CommentStatus"),
                Type = Number("CommentType"),
                UserKey = Number("UserKey"),
                AssignedUserKey = Number("AssignedUserKey"),
                ParentKey = Number("ParentKey"),
                AccessType = Number("AccessType"),
                IsDeleted = Number("IsDeleted"),
                CreationDate = Date("CreationDate"),
                UpdatedDate = Date("UpdatedDate")
            };
        }

        /// <summary>
        /// Same rule as the outline's comment marks: the author always sees a comment; otherwise a
        /// public one is seen by all, an assigned or private one by its assignee, a group one by
        /// the group's members.
        /// </summary>
        private bool IsDisplayComment(CommentViewer comment, long userKey)
        {
            if (comment.UserKey == userKey) return true;
            switch (comment.AccessType)
            {
                case (long)CommentAccessType.Public:
                    return true;
                case (long)CommentAccessType.AssignedUser:
                case (long)CommentAccessType.AssignerCreator:
                    return comment.AssignedUserKey == userKey;
                case (long)CommentAccessType.Group:
                    // Group comments need the viewer's groups, looked up on each call; the
                    // assignee key holds the group's ID.
                    var groups = UserManagement.GetGroupofUser(userKey);
                    return groups != null && groups.Any(g => g.ID == comment.AssignedUserKey);
                default:
                    return false;
            }
        }

        /// <summary>
        /// An archived comment names its dossier; an in-progress one (keyed by leaf node) does not.
        /// </summary>
        private static bool InDossier(CommentViewer comment, Dossier dossier)
        {
            // A DossierKey of 0 is accepted as belonging to any dossier.
            return comment.DossierKey == 0 || comment.DossierKey == dossier.DossierKey;
        }

        private static string DocumentOf(CommentViewer comment)
        {
            // Prefers the leaf id and falls back to the section path; a null comment gives null.
            return string.IsNullOrEmpty(comment?.LeafId) ? comment?.SectionPath : comment.LeafId;
        }

        private static string Resource(Dictionary<string, string> resources, string key)
        {
            // A missing key, or missing resources, returns the key itself as the text.
            return resources != null && resources.TryGetValue(key, out var value) ? value : key;
        }

        /// <summary>
        /// The comments as nodes with their authors, assignees, status and type names and
        /// tooltips, dates in the given time zone.
        /// </summary>
        private List<CommentViewerNode> Decorate(List<CommentViewer> comments, string toolTipFormat, string timeZoneId)
        {
            var userManagement = UserManagement;
            // Caches names for the duration of one call, so each author or assignee is looked up
            // once however many comments refer to it.
            var names = new Dictionary<long, string>();
            string NameOf(long key)
            {
                if (key <= 0) return string.Empty;
                if (!names.TryGetValue(key, out var name))
                {
                    var account = userManagement.GetUserGroup(key);
                    // A user is shown by full name, a group by name, and an unknown key by an
                    // empty string.
                    name = (account as TrsVwrUser)?.FullName ?? account?.Name ?? string.Empty;
                    names[key] = name;
                }
                return name;
            }
            // Both label tables are read once per call; an unknown key gives an empty name.
            var statuses = GetCustomStatuses(CommentStatus);
            var types = GetCustomStatuses(CommentType);

            return comments.Select(c =>
            {
                var node = new CommentViewerNode
                {
                    CommentKey = c.CommentKey,
                    ID = c.CommentKey,
                    DossierKey = c.DossierKey,
                    LeafId = c.LeafId,
                    LeafNodeKey = c.LeafNodeKey,
                    SubmissionKey = c.SubmissionKey,
                    SectionPath = c.SectionPath,
                    SequenceNumber = c.SequenceNumber,
                    Subject = c.Subject,
                    Note = c.Note,
                    AttachedFile = c.AttachedFile,
                    Status = c.Status,
                    Type = c.Type,
                    UserKey = c.UserKey,
                    AuthorId = c.UserKey,
                    AuthorName = NameOf(c.UserKey),
                    AssignedUserKey = c.AssignedUserKey,
                    AssignedUserId = c.AssignedUserKey,
                    AssignedUserName = NameOf(c.AssignedUserKey),
                    ParentKey = c.ParentKey,
                    AccessType = c.AccessType,
                    IsDeleted = c.IsDeleted,
                    CreationDate = string.IsNullOrEmpty(timeZoneId) ? c.CreationDate : DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(c.CreationDate, timeZoneId),
                    UpdatedDate = string.IsNullOrEmpty(timeZoneId) ? c.UpdatedDate : DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(c.UpdatedDate, timeZoneId),
                    StatusName = statuses.TryGetValue(c.Status, out var status) ? status : string.Empty,
                    TypeName = types.TryGetValue(c.Type, out var type) ? type : string.Empty
                };
                // The label of the access type; any value other than group, user or private is
                // shown as "Public".
                switch (c.AccessType)
                {
                    case (long)CommentAccessType.Group: node.CommentAssignTo = "Group"; break;
                    case (long)CommentAccessType.AssignedUser: node.CommentAssignTo = "User"; break;
                    case (long)CommentAccessType.AssignerCreator: node.CommentAssignTo = "Private"; break;
                    default: node.CommentAssignTo = "Public"; break;
                }
                if (!string.IsNullOrEmpty(toolTipFormat))
                {
                    // The format arguments are, in order: the sequence number, the document, the
                    // author's name and the already converted creation date.
                    node.ToolTip = string.Format(toolTipFormat, node.SequenceNumber, DocumentOf(node), node.AuthorName, node.CreationDate);
                }
                return node;
            }).ToList();
        }

        /// <summary>
        /// Top comments with their replies below them, in the order read (by key).
        /// </summary>
        private static List<CommentViewerNode> BuildTree(List<CommentViewerNode> nodes)
        {
            // Duplicate keys keep their first node, and replies are added to their parent's
            // Children in input order.
            var byKey = nodes.GroupBy(n => n.CommentKey).ToDictionary(g => g.Key, g => g.First());
            foreach (var node in nodes.Where(n => n.ParentKey != 0 && byKey.ContainsKey(n.ParentKey)))
            {
                byKey[node.ParentKey].Children.Add(node);
            }
            // Only top comments are returned; replies are reached through their parents, and
            // replies with no parent in the list are dropped.
            return nodes.Where(n => n.ParentKey == 0).ToList();
        }

        private static CommentViewerNode Find(List<CommentViewerNode> nodes, long commentKey)
        {
            foreach (var node in nodes)
            {
                // Depth-first search: a node is checked before its children, and the first match
                // is returned.
                var found = node.CommentKey == commentKey ? node : Find(node.Children, commentKey);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The submission of the comment's sequence and the leaf node of its leaf in the application
        /// named as the in-progress dossier; both stay 0 when there is none.
        /// </summary>
        private static void SetInProgressKeys(NewCommentViewerModel comment, string applicationName)
        {
            using (var dal = new AccessDal(false))
            {
                // The parameters are positional "?" markers, so their list order must follow the
                // query. Deleted applications, submissions and leaf nodes are skipped, and the
                // lowest LeafNodeKey wins when several match.
                var row = dal.ExecuteQuery("SELECT s.SubmissionKey, l.LeafNodeKey FROM ECTD_Application a, ECTD_Submission s, ECTD_LeafNode l WHERE a.ApplicationName = ? AND a.IsDeleted = 0"
                    + " AND s.ApplicationKey = a.ApplicationKey AND s.SequenceNumber = ? AND s.IsDeleted = 0 AND l.SubmissionKey = s.SubmissionKey AND l.LeafId = ? AND l.IsDeleted = 0 ORDER BY l.LeafNodeKey",
                    new List<DbParameter>
                    {
                        new DbParameter { Name = "ApplicationName", Value = applicationName },
                        new DbParameter { Name = "SequenceNumber", Value = Util.Db2Long(comment.SequenceNumber) },
                        new DbParameter { Name = "LeafId", Value = comment.LeafId }
                    }).Rows.Cast<DataRow>().FirstOrDefault();
                if (row != null)
                {
                    comment.SubmissionKey = Util.Db2Long(row["SubmissionKey"].ToString());
                    comment.LeafNodeKey = Util.Db2Long(row["LeafNodeKey"].ToString());
                }
            }
        }

        /// <summary>
        /// Whether a comment is on the document of the leaf id and sequence number: an archived one by both,
        /// an in-progress one by the submission and leaf node they have in the application.
        /// </summary>
        private static Func<CommentViewer, bool> OnDocument(Dossier dossier, string leafInfo, string sequenceNumber)
        {
            // The predicate is built once, so for an in-progress dossier the key lookup runs once
            // and not once per comment.
            if (!IsIntegration(dossier))
            {
                return c => c.LeafId == leafInfo && c.SequenceNumber == sequenceNumber;
            }
            var document = new NewCommentViewerModel { LeafId = leafInfo, SequenceNumber = sequenceNumber };
            SetInProgressKeys(document, dossier.Name);
            return c => c.SubmissionKey == document.SubmissionKey && c.LeafNodeKey == document.LeafNodeKey;
        }

        /// <summary>
        /// The custom statuses of one kind ("Comment Status", "Comment Type") by key.
        /// </summary>
        private static Dictionary<long, string> GetCustomStatuses(string statusType)
        {
            using (var dal = new AccessDal(false))
            {
                var table = dal.ExecuteQuery("SELECT CustomStatusKey, StatusName FROM VELVOVO_CustomStatus WHERE StatusType = ?",
                    new List<DbParameter> { new DbParameter { Name = "StatusType", Value = statusType } });
                // Keys are read as numbers; when a key appears twice, the first row's name is
                // kept.
                return table.Rows.Cast<DataRow>().GroupBy(r => Util.Db2Long(r["CustomStatusKey"].ToString()))
                    .ToDictionary(g => g.Key, g => g.First()["StatusName"].ToString());
            }
        }
        #endregion
    }
}
