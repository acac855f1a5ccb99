/*
 * Reads and writes dossier workflow status rows and viewer comments for the data-access class. A
 * workflow status is saved by a stored procedure. A follow-up query then finds that row's id, and
 * cached workflow node rows for the dossier are cleared. Comment, history and delete calls choose
 * their tables by stage and isInteration: stage 0 with isInteration true goes to the ECTD_ tables
 * through the InProgressDossier methods, and any other combination goes to the VWR_ tables through
 * the ArchivedDossier methods. Most methods log failures through _log and return -1, null or an
 * empty object instead of throwing, so callers must check the returned value.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using System.Linq;
using System.Linq.Expressions;
using VELTATIA.TRS.Viewer.Utilities;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    public partial class DossierDBAccess : GeneralDBAccess, IDossierDBAccess
    {
        /// <summary>
        /// Add new or Update existing workflow status
        /// </summary>
        /// <param name="workflowStatus"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public int InsertUpdateWorkflowStatus(WorkflowStatusInsertUpdate workflowStatus, long userId)
        {
            // -1 is returned when there is no database access, when any step throws, or when the
            // lookup below finds no row.
            int result = -1;
            if (_dbAccess == null) return result;
            try
            {
                // The procedure receives named parameters. The id of the affected row is not taken
                // from its result; it is read back by a separate query further down.
                var command = _dbAccess.GetCommandInstance("spVwrUpsertWorkflowStatus");
                command.CommandType = CommandType.StoredProcedure;
                command.AddParameter("DossierKey", workflowStatus.DossierKey);
                // A DOSSIER-level status never carries a review sequence. Other types pass
                // SubmissionNumber, or DBNull when it is null.
                if (workflowStatus.WorkflowType == WorkflowType.DOSSIER) command.AddParameter("ReviewSequence", DBNull.Value);
                else command.AddParameter("ReviewSequence", workflowStatus.SubmissionNumber ?? (object)DBNull.Value);
                // Only SECTION, DSD and DOCUMENT statuses are tied to a section path, which they
                // take from WorkflowKey. Every other type stores NULL there.
                if (workflowStatus.WorkflowType == WorkflowType.SECTION || workflowStatus.WorkflowType == WorkflowType.DSD || workflowStatus.WorkflowType == WorkflowType.DOCUMENT) command.AddParameter("SectionPath", workflowStatus.WorkflowKey);
                else command.AddParameter("SectionPath", DBNull.Value);
                command.AddParameter("Type", (int)workflowStatus.WorkflowType);
                command.AddParameter("Status", (int)workflowStatus.WorkflowStatus);
                // An empty or null ManualStatus is stored as NULL rather than as an empty string.
                command.AddParameter("ManualStatus", !string.IsNullOrEmpty(workflowStatus.ManualStatus) ? (object)workflowStatus.ManualStatus : DBNull.Value);
                command.AddParameter("SequenceStatus", (int)workflowStatus.SequenceStatus);
                command.AddParameter("ModuleStatus", (int)workflowStatus.ModuleStatus);
                command.AddParameter("SectionStatus", (int)workflowStatus.SectionStatus);
                command.AddParameter("DocumentStatus", (int)workflowStatus.DocumentStatus);
                // The flag is sent as 1 or 0 rather than as a boolean.
                command.AddParameter("p_isautotransition", workflowStatus.IsAutoTransition ? 1 : 0);
                command.AddParameter("UserId", userId);
                // The update time is the server's local time, not UTC.
                command.AddParameter("p_updateddate", DateTime.Now);
                var procResult = _dbAccess.ExecuteNonQuery(command);

                // These repeat the choices made for the procedure parameters so that the lookup
                // targets the same row the procedure wrote.
                string reviewSequence = workflowStatus.WorkflowType == WorkflowType.DOSSIER ? null : workflowStatus.SubmissionNumber;
                string sectionPath = (workflowStatus.WorkflowType == WorkflowType.SECTION || workflowStatus.WorkflowType == WorkflowType.DSD || workflowStatus.WorkflowType == WorkflowType.DOCUMENT) ? workflowStatus.WorkflowKey : null;
                // A null or empty value needs IS NULL, because "= ?" with a NULL never matches in
                // SQL and the row would not be found.
                string reviewSequenceClause = string.IsNullOrEmpty(reviewSequence) ? $"{DBColumnName.ReviewSequence} IS NULL" : $"{DBColumnName.ReviewSequence} = ?";
                string sectionPathClause = string.IsNullOrEmpty(sectionPath) ? $"{DBColumnName.SectionPath} IS NULL" : $"{DBColumnName.SectionPath} = ?";
                // Descending id order puts the newest row first when several rows match the same
                // key, and only that first row is read.
                var getIdQuery = $@"SELECT {DBColumnName.Id} FROM VWR_INDX_WORKFLOW_STATUS
					  WHERE {DBColumnName.DossierKey} = ? AND {DBColumnName.Type} = ? AND {reviewSequenceClause} AND {sectionPathClause}
					  ORDER BY {DBColumnName.Id} DESC";
                // The markers are positional ?, so parameters are added in marker order:
                // DossierKey, Type, then ReviewSequence and SectionPath only when their clause
                // uses a marker.
                var getIdCommand = _dbAccess.GetCommandInstance(getIdQuery);
                getIdCommand.AddParameter(DBColumnName.DossierKey, workflowStatus.DossierKey);
                getIdCommand.AddParameter(DBColumnName.Type, (int)workflowStatus.WorkflowType);
                if (!string.IsNullOrEmpty(reviewSequence))
                {
                    getIdCommand.AddParameter(DBColumnName.ReviewSequence, reviewSequence);
                }
                if (!string.IsNullOrEmpty(sectionPath))
                {
                    getIdCommand.AddParameter(DBColumnName.SectionPath, sectionPath);
                }
                var getIdDt = _dbAccess.ExecuteQuery(getIdCommand);
                if (getIdDt != null && getIdDt.Rows.Count > 0)
                {
                    // The first row holds the highest matching id, which becomes the method's
                    // return value.
                    result = Util.Db2Int(getIdDt.Rows[0][DBColumnName.Id]?.ToString());
                }

                // The cache is cleared only when a row id was found. Keys are matched by the
                // prefix "{DossierKey}_" ignoring case, so for dossier 42 a key "42_x" is removed
                // while "420_x" is kept.
                if (result > 0)
                {
                    string cachePrefix = $"{workflowStatus.DossierKey}_";
                    // The matching keys are copied to a list first, so removal does not run while
                    // the key sequence is still being read.
                    foreach (string key in _workflowNodesRowsCache.Keys.Where(k => k.StartsWith(cachePrefix, StringComparison.OrdinalIgnoreCase)).ToList())
                    {
                        _workflowNodesRowsCache.TryRemove(key, out _);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any failure returns -1, even when the procedure has already written the row.
                _log.Error($"Error when trying to run InsertUpdateWorkflowStatus.", ex);
                return -1;
            }
        }

        /// <summary>
        /// Get workflow status of all submissions inside a dossier to display on the report
        /// </summary>
        /// <param name="dossierKey"></param>
        /// <returns></returns>
        public Dictionary<string, Entity.DossierView.WorkflowStatus> GetWorkflowStatusForReport(long dossierKey)
        {
            // Keyed by a workflow key built per row below. A later row that produces the same key
            // replaces the earlier one.
            Dictionary<string, Entity.DossierView.WorkflowStatus> reportWorkflowStatus = new Dictionary<string, Entity.DossierView.WorkflowStatus>();
            // For each status row the query picks the history entry with the latest UpdatedDate
            // (aliased LatestHistoryId, though it is a date) and joins the user who made it. A
            // status with no history keeps empty user fields and date.
            var strQuery = $@"SELECT ws.{DBColumnName.Id}, ws.{DBColumnName.Status}, ws.{DBColumnName.SectionPath}, ws.{DBColumnName.Type}, ws.{DBColumnName.ReviewSequence}, ws.{DBColumnName.ManualStatus},
											ug.{DBColumnName.UserName}, ug.{DBColumnName.FirstName}, ug.{DBColumnName.MiddleInitial}, ug.{DBColumnName.LastName}, ug.{DBColumnName.Email}, history.{DBColumnName.UpdatedDate} as ModifiedDate
					FROM VWR_INDX_WORKFLOW_STATUS ws
					LEFT JOIN (
						SELECT {DBColumnName.WorkflowStatusId}, MAX({DBColumnName.UpdatedDate}) AS LatestHistoryId
						FROM VWR_INDX_WORKFLOW_HISTORY
						GROUP BY {DBColumnName.WorkflowStatusId}
					) latestHistory ON ws.{DBColumnName.Id} = latestHistory.{DBColumnName.WorkflowStatusId}
					LEFT JOIN VWR_INDX_WORKFLOW_HISTORY history ON history.{DBColumnName.WorkflowStatusId} = latestHistory.{DBColumnName.WorkflowStatusId} AND history.{DBColumnName.UpdatedDate} = latestHistory.LatestHistoryId
					LEFT JOIN VELVOVO_USERGROUP ug ON history.{DBColumnName.UserId} = ug.{DBColumnName.UserKey}
					WHERE ws.{DBColumnName.DossierKey} = ?";
            IVwrDbCommand command = _dbAccess.GetCommandInstance(strQuery);
            command.AddParameter(DBColumnName.DossierKey, dossierKey);
            // This method has no null check and no try/catch, so query errors reach the caller.
            DataTable dt = _dbAccess.ExecuteQuery(command);
            foreach (DataRow row in dt.Rows)
            {
                string workflowKey = Util.Db2String(row[DBColumnName.SectionPath]);
                // The encoded slash "&#47;" is rewritten to "&47;" so that the report keys keep
                // the same form as the keys used by the caller.
                if (!string.IsNullOrEmpty(workflowKey)) workflowKey = workflowKey.Replace("&#47;", "&47;");

                // The stored integer is cast straight to the enum.
                WorkflowStatusEnum status = (WorkflowStatusEnum)Util.Db2Int(row[DBColumnName.Status]);
                var wfStatus = new Entity.DossierView.WorkflowStatus()
                {
                    WorkflowStatusId = Util.Db2Int(row[DBColumnName.Id]),
                    Status = status,
                    ManualStatus = Util.Db2String(row[DBColumnName.ManualStatus]),
                    Type = Util.Db2String(row[DBColumnName.Type]),
                    ReviewSequence = Util.Db2String(row[DBColumnName.ReviewSequence]),
                    SectionPath = workflowKey,
                    ModifiedBy = FormatWorkflowModifiedBy(
                        Util.Db2String(row[DBColumnName.UserName]),
                        Util.Db2String(row[DBColumnName.FirstName]),
                        Util.Db2String(row[DBColumnName.MiddleInitial]),
                        Util.Db2String(row[DBColumnName.LastName]),
                        Util.Db2String(row[DBColumnName.Email])),
                    ModifiedDate = Util.Db2Date(row["ModifiedDate"])
                };
                // Type is read as a string, so it is compared with the enum's integer value in
                // text form. SUBMISSION rows are keyed by review sequence, and DOSSIER rows by the
                // dossier key.
                if (wfStatus.Type == ((int)WorkflowType.SUBMISSION).ToString())
                {
                    workflowKey = wfStatus.ReviewSequence;
                }
                else if (wfStatus.Type == ((int)WorkflowType.DOSSIER).ToString())
                {
                    workflowKey = dossierKey.ToString();
                }
                else if (!string.IsNullOrEmpty(workflowKey) && !workflowKey.StartsWith($"{wfStatus.ReviewSequence}#"))
                {
                    workflowKey = $"{wfStatus.ReviewSequence}#{workflowKey}";
                    wfStatus.SectionPath = workflowKey;
                }
                // The indexer is used rather than Add, so duplicate keys overwrite instead of
                // throwing.
                reportWorkflowStatus[workflowKey] = wfStatus;
            }
            return reportWorkflowStatus;
        }

        public List<Entity.DossierView.WorkflowStatus> GetListWorkflowStatusByDossier(long dossierKey)
        {
            List<Entity.DossierView.WorkflowStatus> installedWorkflows = new List<Entity.DossierView.WorkflowStatus>();
            // A missing database access gives null, while an error or an empty result gives an
            // empty list.
            if (_dbAccess == null) return null;
            try
            {
                // The statement is built with string.Format, but the dossier key is bound through
                // a ? parameter.
                var strQuery = string.Format("SELECT * FROM {0} WHERE {1} = ?", "VWR_INDX_WORKFLOW_STATUS", DBColumnName.DossierKey);

                var parameters = new List<DbParameter>()
                {
                    new DbParameter(){ Name = DBColumnName.DossierKey, Value = dossierKey }
                };
                var dt = _dbAccess.ExecuteQuery(strQuery, parameters);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        var comment = new Entity.DossierView.WorkflowStatus();
                        // Only Status, ReviewSequence, DossierId and Type are filled; the other
                        // properties keep their defaults.
                        comment.Status = (WorkflowStatusEnum)Util.Db2Int(row["Status"].ToString().Trim());
                        // A DBNull sequence becomes an empty string here, because DBNull.ToString
                        // returns "".
                        comment.ReviewSequence = row["ReviewSequence"].ToString().Trim();
                        comment.DossierId = dossierKey.ToString();
                        comment.Type = row["Type"].ToString().Trim();
                        installedWorkflows.Add(comment);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Error when trying to run function GetListWorkflowStatusByDossier.", ex);
            }
            return installedWorkflows;
        }

        /// <summary>
        /// Builds the "modified by" text shown on the report. For example, user "user1", first
        /// "First", no middle initial, last "Last" and email "mail" give "user1 - First Last
        /// (mail)".
        /// </summary>
        private string FormatWorkflowModifiedBy(string userName, string firstName, string middleInitial, string lastName, string email)
        {
            string displayName = (userName ?? string.Empty).Trim();
            // Blank name parts are dropped and the rest are trimmed, so a missing middle initial
            // leaves no double space.
            string fullName = string.Join(" ", new[] { firstName, middleInitial, lastName }
                .Where(value => !string.IsNullOrWhiteSpace(value))
                .Select(value => value.Trim()));

            string metadata = string.Empty;
            // The text after the dash prefers name and email together, then the name alone, then
            // the email in parentheses, then nothing.
            if (!string.IsNullOrWhiteSpace(fullName) && !string.IsNullOrWhiteSpace(email))
            {
                metadata = $"{fullName} ({email.Trim()})";
            }
            else if (!string.IsNullOrWhiteSpace(fullName))
            {
                metadata = fullName;
            }
            else if (!string.IsNullOrWhiteSpace(email))
            {
                metadata = $"({email.Trim()})";
            }

            // With no user name only the name and email text is returned, which can be empty. With
            // no name or email the user name stands alone.
            if (string.IsNullOrWhiteSpace(displayName))
            {
                return metadata;
            }
            return string.IsNullOrWhiteSpace(metadata) ? displayName : $"{displayName} - {metadata}";
        }

        /// <summary>
        /// Stage value 0 together with isInteration true sends the insert to the in-progress
        /// method; every other combination goes to the archived method. The same rule is used by
        /// the update, get, delete and history methods below.
        /// </summary>
        public long InsertComment(NewCommentViewerModel input, DossierStage dossierStage, bool isInteration)
        {
            if (dossierStage == 0 && isInteration)
            {
                return InsertCommentInProgressDossier(input);
            }
            else
            {
                return InsertCommentArchivedDossier(input);
            }
        }
        /// <summary>
        /// Uses the same stage and isInteration rule as InsertComment.
        /// </summary>
        public int UpdateComment(NewCommentViewerModel input, DossierStage dossierStage, bool isInteration)
        {
            if (dossierStage == 0 && isInteration)
            {
                return UpdateCommentInProgressDossier(input);
            }
            else { return UpdateCommentArchivedDossier(input); }
        }

        /// <summary>
        /// Returns null if the chosen query throws. appName is passed only on the in-progress path.
        /// </summary>
        public DataTable GetComments(long userid, long dossierKey, bool isUser, bool combined, DossierStage dossierStage, bool isInteration, string appName, bool isDeleted)
        {
            try
            {
                if (dossierStage == 0 && isInteration)
                {
                    return GetCommentsInProgressDossier(userid, dossierKey, isUser, combined, appName, isDeleted);
                }
                else
                {
                    return GetCommentsArchivedDossier(userid, dossierKey, isUser, combined, isDeleted);
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Error when trying to run function GetComments.", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns null on error. dossierKey does not enter this query.
        /// </summary>
        public DataTable GetCommentsInProgressDossier(long userid, long dossierKey, bool isUser, bool combined, string appName, bool isDeleted)
        {
            try
            {
                DataTable data = new DataTable();
                string condition = "";
                List<DbParameter> parameters = new List<DbParameter>();
                {
                    // Both flags must be true for the wider visibility rule; the non-short-circuit
                    // & gives the same result as && on booleans.
                    if (isUser & combined)
                    {
                        // A comment is visible if its access type is Select, if the user wrote it,
                        // if it is assigned to the user, or if it is assigned to a group that
                        // lists the user as a child in VELVOVO_ObjectTree. The joins to
                        // submission, application and leaf node are written as WHERE conditions.
                        condition =
                            $" where a.IsDeleted= ? and c.ApplicationName = ? and c.ApplicationKey = b.ApplicationKey and a.LeafNodeKey = l.LeafNodeKey and b.SubmissionKey = a.SubmissionKey and ( a.accesstype = ? or a.userkey = ? or a.assigneduserkey = ? or a.assigneduserkey in (select parentkey from VELVOVO_ObjectTree where childkey = ? and parenttype = ? and childtype = ?) )";
                        // Values are added in the order of the ? markers: deleted, appName,
                        // accesstype, three user keys, parenttype, childtype. The repeated
                        // "userkey" names are intended.
                        parameters.Add(new DbParameter { Name = "deleted", Value = Convert.ToInt32(isDeleted) });
                        parameters.Add(new DbParameter { Name = "appName", Value = appName });
                        parameters.Add(new DbParameter { Name = "accesstype", Value = (int)AccessType.Select });
                        parameters.Add(new DbParameter { Name = "userkey", Value = userid });
                        parameters.Add(new DbParameter { Name = "userkey", Value = userid });
                        parameters.Add(new DbParameter { Name = "userkey", Value = userid });
                        parameters.Add(new DbParameter { Name = "parenttype", Value = Convert.ToInt32(ObjectType.AppSecObjGroup) });
                        parameters.Add(new DbParameter { Name = "childtype", Value = Convert.ToInt32(ObjectType.AppSecObjUser) });
                    }
                    else
                    {
                        // This branch returns only comments assigned directly to the user, deleted
                        // or not as isDeleted asks.
                        condition = " where a.assigneduserkey = ? and a.IsDeleted = ? and a.LeafNodeKey = l.LeafNodeKey and b.SubmissionKey = a.SubmissionKey and c.ApplicationKey = b.ApplicationKey";
                        parameters.Add(new DbParameter { Name = "assigneduserkey", Value = userid });
                        parameters.Add(new DbParameter { Name = "deleted", Value = Convert.ToInt32(isDeleted) });
                    }
                }
                // The condition is added after the FROM list, which joins four tables with commas.
                // Rows are returned in ascending comment key order.
                var strQuery = "select a.leafnodekey, a.commentkey, a.leafnodekey, a.submissionkey, a.subject, a.note, a.attachedfile, a.commentstatus, l.XlinkHref,b.SequenceNumber, a.CommentType, a.userkey, a.assigneduserkey, a.parentkey, a.accesstype, a.isdeleted, a.creationdate, a.updateddate  from ectd_comment a , ectd_submission b , ectd_application c, ectd_leafnode l" + condition + " Order By a.CommentKey ASC ";
                data = _dbAccess.ExecuteQuery(strQuery, parameters);
                return data;
            }
            catch (Exception ex)
            {
                _log.Error($"Error when trying to run function GetCommentsInProgressDossier.", ex);
                return null;
            }
        }
        /// <summary>
        /// Same visibility rules as the in-progress query, but against the single vwr_ectd_comment
        /// table. Returns null on error.
        /// </summary>
        public DataTable GetCommentsArchivedDossier(long userid, long dossierKey, bool isUser, bool combined, bool isDeleted)
        {
            try
            {
                DataTable data = new DataTable();
                string condition = "";
                List<DbParameter> parameters = new List<DbParameter>();
                {
                    if (isUser & combined)
                    {
                        // The combined branch also limits results to the given dossier, and its
                        // markers are filled in order: deleted, dossierKey, accesstype, three user
                        // keys, parenttype, childtype.
                        condition =
                            $" where a.IsDeleted= ? and a.dossierkey = ? and ( a.accesstype = ? or a.userkey = ? or a.assigneduserkey = ? or a.assigneduserkey in (select parentkey from VELVOVO_ObjectTree where childkey = ? and parenttype = ? and childtype = ?) )";
                        parameters.Add(new DbParameter { Name = "deleted", Value = Convert.ToInt32(isDeleted) });
                        parameters.Add(new DbParameter { Name = "dossierKey", Value = dossierKey });
                        parameters.Add(new DbParameter { Name = "accesstype", Value = (int)AccessType.Select });
                        parameters.Add(new DbParameter { Name = "userkey", Value = userid });
                        parameters.Add(new DbParameter { Name = "userkey", Value = userid });
                        parameters.Add(new DbParameter { Name = "userkey", Value = userid });
                        parameters.Add(new DbParameter { Name = "parenttype", Value = Convert.ToInt32(ObjectType.AppSecObjGroup) });
                        parameters.Add(new DbParameter { Name = "childtype", Value = Convert.ToInt32(ObjectType.AppSecObjUser) });
                    }
                    else
                    {
                        // This branch returns only comments assigned directly to the user and
                        // applies no dossier filter.
                        condition = " where a.assigneduserkey = ? and a.IsDeleted = ?";
                        parameters.Add(new DbParameter { Name = "assigneduserkey", Value = userid });
                        parameters.Add(new DbParameter { Name = "deleted", Value = Convert.ToInt32(isDeleted) });
                    }
                }
                var strQuery = "select a.commentkey, a.dossierkey, a.leafid, a.sectionpath, a.sequencenumber, a.subject, a.note, a.attachedfile, a.commentstatus,   a.CommentType, a.userkey, a.assigneduserkey, a.parentkey, a.accesstype, a.isdeleted, a.creationdate, a.updateddate  from vwr_ectd_comment a " + condition + " Order By a.CommentKey ASC ";
                data = _dbAccess.ExecuteQuery(strQuery, parameters);
                return data;
            }
            catch (Exception ex)
            {
                _log.Error($"Error when trying to run function GetComments.", ex);
                return null;
            }
        }

        /// <summary>
        /// On an exception from either path an empty CommentViewer is returned instead of null.
        /// </summary>
        public CommentViewer GetComment(long commentId, DossierStage dossierStage, bool isInteration)
        {
            try
            {
                if (dossierStage == 0 && isInteration)
                {
                    return GetCommentInProgressDossier(commentId);
                }
                else
                {
                    return GetCommentArchivedDossier(commentId);
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Error when trying to run function DeleteComment.", ex);
                return new CommentViewer();
            }
        }

        /// <summary>
        /// Returns null without database access, an empty CommentViewer when the key has no row or
        /// the query fails, and otherwise the first row mapped by eCTDDbToComment.
        /// </summary>
        public CommentViewer GetCommentInProgressDossier(long commentId)
        {
            CommentViewer comment = new CommentViewer();
            if (_dbAccess == null)
            {
                return null;
            }
            try
            {

                var param = new List<DbParameter>();
                param.Add(new DbParameter() { Name = DBColumnName.CommentKey, Value = commentId });
                var strQuery = string.Format("SELECT * FROM {0} WHERE {1} = ?", TableName.ECTD_COMMENT, DBColumnName.CommentKey);

                var dt = _dbAccess.ExecuteQuery(strQuery, param);

                if (dt.Rows.Count > 0)
                {
                    DataRow row = dt.Rows[0];
                    comment = eCTDDbToComment(row);
                }

                return comment;
            }
            catch (Exception ex)
            {
                _log.Error($"Error when trying to run function UpdateComment.", ex);
                return comment;
            }
        }
        /// <summary>
        /// Same contract as the in-progress version, but reads VWR_ECTD_COMMENT and maps the row
        /// with DbToComment.
        /// </summary>
        public CommentViewer GetCommentArchivedDossier(long commentId)
        {
            CommentViewer comment = new CommentViewer();
            if (_dbAccess == null)
            {
                return null;
            }
            try
            {

                var param = new List<DbParameter>();
                param.Add(new DbParameter() { Name = DBColumnName.CommentKey, Value = commentId });
                var strQuery = string.Format("SELECT * FROM {0} WHERE {1} = ?", TableName.VWR_ECTD_COMMENT, DBColumnName.CommentKey);

                var dt = _dbAccess.ExecuteQuery(strQuery, param);

                if (dt.Rows.Count > 0)
                {
                    DataRow row = dt.Rows[0];
                    comment = DbToComment(row);
                }

                return comment;
            }
            catch (Exception ex)
            {
                _log.Error($"Error when trying to run function UpdateComment.", ex);
                return comment;
            }
        }

        /// <summary>
        /// Returns -1 if the chosen delete path throws.
        /// </summary>
        public int DeleteComment(long commentId, DossierStage dossierStage, bool isInteration)
        {
            try
            {
                if (dossierStage == 0 && isInteration)
                {
                    return DeleteCommentInProgressDossier(commentId);
                }
                else
                {
                    return DeleteCommentArchivedDossier(commentId);
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Error when trying to run function DeleteComment.", ex);
                return -1;
            }
        }

        /// <summary>
        /// Deletion is soft: IsDeleted is set to 1 and the row stays, so the comment queries can
        /// still return it when isDeleted is true. The result is what ExecuteNonQuery returns, or
        /// -1 on missing access or error.
        /// </summary>
        public int DeleteCommentInProgressDossier(long commentId)
        {
            int result = -1;
            if (_dbAccess == null)
            {
                return result;
            }
            try
            {
                var param = new List<DbParameter>();
                param.Add(new DbParameter() { Name = DBColumnName.CommentKey, Value = commentId });
                var strQuery = string.Format("UPDATE {0} SET {1} = 1 WHERE {2} = ?"
                , TableName.ECTD_COMMENT, DBColumnName.IsDeleted, DBColumnName.CommentKey);

                result = _dbAccess.ExecuteNonQuery(strQuery, param);

                return result;
            }
            catch (Exception ex)
            {
                _log.Error($"Error when trying to run function DeleteComment.", ex);
                return result;
            }
        }
        /// <summary>
        /// Soft delete against VWR_ECTD_COMMENT, with the same return values as the in-progress
        /// version.
        /// </summary>
        public int DeleteCommentArchivedDossier(long commentId)
        {
            int result = -1;
            if (_dbAccess == null)
            {
                return result;
            }
            try
            {
                var param = new List<DbParameter>();
                param.Add(new DbParameter() { Name = DBColumnName.CommentKey, Value = commentId });
                var strQuery = string.Format("UPDATE {0} SET {1} = 1 WHERE {2} = ?"
                , TableName.VWR_ECTD_COMMENT, DBColumnName.IsDeleted, DBColumnName.CommentKey);

                result = _dbAccess.ExecuteNonQuery(strQuery, param);

                return result;
            }
            catch (Exception ex)
            {
                _log.Error($"Error when trying to run function DeleteComment.", ex);
                return result;
            }
        }

        /// <summary>
        /// Insert comment history
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public int InsertCommentHistory(CommentHistory input)
        {
            // History is always written to VWR_COMMENTHISTORY, whichever stage the comment belongs
            // to.
            int result = -1;
            if (_dbAccess == null)
            {
                return result;
            }

            try
            {
                // The twelve values are added in the same order as the twelve columns and ?
                // markers in the INSERT.
                var param = new List<DbParameter>();
                param.Add(new DbParameter() { Name = DBColumnName.CommentKey, Value = input.CommentKey });
                param.Add(new DbParameter() { Name = DBColumnName.ActionCode, Value = input.ActionCode });
                param.Add(new DbParameter() { Name = DBColumnName.UserName, Value = input.UserName });
                param.Add(new DbParameter() { Name = DBColumnName.ActionDate, Value = input.ActionDate });
                param.Add(new DbParameter() { Name = DBColumnName.ReasonForChange, Value = input.ReasonForChange });
                param.Add(new DbParameter() { Name = DBColumnName.StringResourceId, Value = input.StringResourceId });
                param.Add(new DbParameter() { Name = DBColumnName.Param0, Value = input.Param0 });
                param.Add(new DbParameter() { Name = DBColumnName.Param1, Value = input.Param1 });
                param.Add(new DbParameter() { Name = DBColumnName.Param2, Value = input.Param2 });
                param.Add(new DbParameter() { Name = DBColumnName.Param3, Value = input.Param3 });
                param.Add(new DbParameter() { Name = DBColumnName.Param4, Value = input.Param4 });
                param.Add(new DbParameter() { Name = DBColumnName.Param5, Value = input.Param5 });

                var strQuery = $@"INSERT INTO {TableName.VWR_COMMENTHISTORY} ({DBColumnName.CommentKey}, {DBColumnName.ActionCode}, {DBColumnName.UserName}, {DBColumnName.ActionDate}, {DBColumnName.ReasonForChange}, {DBColumnName.StringResourceId}, {DBColumnName.Param0}, {DBColumnName.Param1}, {DBColumnName.Param2}, {DBColumnName.Param3}, {DBColumnName.Param4}, {DBColumnName.Param5})
										VALUES (?,?,?,?,?,?,?,?,?,?,?,?)";
                result = _dbAccess.ExecuteNonQuery(strQuery, param);

                return result;
            }
            catch (Exception ex)
            {
                _log.Error($"Error when trying to run function Insert history.", ex);
                return result;
            }
        }

        /// <summary>
        /// The History argument is a comment key; all history rows for that comment are returned,
        /// or null on missing access or error.
        /// </summary>
        public DataTable GetHistory(long History, DossierStage dossierStage, bool isInteration)
        {
            DataTable data = null;
            if (_dbAccess == null)
            {
                return null;
            }

            try
            {
                var param = new List<DbParameter>();
                param.Add(new DbParameter() { Name = DBColumnName.CommentKey, Value = History });
                var strQuery = "";
                // In-progress dossiers read ECTD_COMMENTHISTORY, and all others read
                // VWR_COMMENTHISTORY.
                if (dossierStage == 0 && isInteration)
                {
                    strQuery = string.Format("SELECT * FROM {0} WHERE {1} = ?", TableName.ECTD_COMMENTHISTORY, DBColumnName.CommentKey);
                }
                else
                {
                    strQuery = string.Format("SELECT * FROM {0} WHERE {1} = ?", TableName.VWR_COMMENTHISTORY, DBColumnName.CommentKey);
                }
                data = _dbAccess.ExecuteQuery(strQuery, param);

                return data;
            }
            catch (Exception ex)
            {
                _log.Error($"Error when trying to run function select history.", ex);
                return data;
            }
        }

        /// <summary>
        /// Get list deleted comment for user
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="dossierKey"></param>
        /// <param name="isUser"></param>
        /// <param name="combined"></param>
        /// <param name="dossierStage"></param>
        /// <param name="isInteration"></param>
        /// <param name="appName"></param>
        /// <returns></returns>
        public DataTable GetDeletedComments(long userid, long dossierKey, bool isUser, bool combined, DossierStage dossierStage, bool isInteration, string appName)
        {
            // Reuses the comment queries with isDeleted forced to true, so only soft-deleted
            // comments come back. Returns null on error.
            try
            {
                if (dossierStage == 0 && isInteration)
                {
                    return GetCommentsInProgressDossier(userid, dossierKey, isUser, combined, appName, true);
                }
                else
                {
                    return GetCommentsArchivedDossier(userid, dossierKey, isUser, combined, true);
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Error when trying to run function DeleteComment.", ex);
                return null;
            }
        }
    }
}
