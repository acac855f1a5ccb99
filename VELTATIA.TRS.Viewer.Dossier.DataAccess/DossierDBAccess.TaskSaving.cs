/*
 * Persists a task and everything attached to it: the task row, its assignments, each assignment's
 * file attachments, history entries, links to related tasks and links to RFIs. SaveTaskInformation
 * drives the work. It first writes the task through a PostgreSQL function or a stored procedure,
 * chosen by the connection's provider name, and resolves the task id. It then passes that id to
 * the helpers that write the child records. Assignments and attachments are reconciled against the
 * database: stored rows that are missing from the incoming lists are deleted, then the incoming
 * ones are inserted or updated. Related-task and RFI links are changed only through their add and
 * delete flags.
 */
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    public partial class DossierDBAccess : GeneralDBAccess, IDossierDBAccess, VELTATIA.TRS.Viewer.DataAccess.Interface.IDbTransaction
    {
        #region Task Management
        /// <summary>
        /// Returns a result with Success true and the saved task id, or Success false with TaskId
        /// 0. When an exception was caught, Message holds its text. The model's Task and child
        /// objects are changed in place: dates are filled in and ids are assigned. Failures are not
        /// rethrown, so callers must check Success. If a later step throws, model.Task.TaskId may
        /// already hold the new id while result.TaskId stays 0.
        /// </summary>
        public TaskSaveResult SaveTaskInformation(TaskSaveModel model, string description)
        {
            // Starts as a failure so that each early return and the catch block report Success
            // false and TaskId 0 without further setup.
            TaskSaveResult result = new TaskSaveResult
            {
                Success = false,
                TaskId = 0
            };

            // With no database accessor or no task, nothing is attempted and the default failed
            // result is returned with no Message.
            if (_dbAccess == null)
                return result;

            if (model?.Task == null)
                return result;

            try
            {
                var task = model.Task;

                // Must be evaluated before the save, because both branches below overwrite TaskId
                // with the id the database returns. For example, TaskId 0 stays new even after it
                // becomes 42. The flag later tells the related-task and RFI helpers to insert
                // every link.
                bool isNewTask = task.TaskId <= 0;

                // CreatedDate is filled only when unset. ModifiedDate is filled only when null, so
                // a modified date the caller already set is passed through unchanged.
                if (task.CreatedDate == default)
                    task.CreatedDate = DateTime.Now;

                if (!task.ModifiedDate.HasValue)
                    task.ModifiedDate = DateTime.Now;

                var providerType = _dbAccess.GetConnectionInstance().Provider;
                // Exact, case-sensitive match on the provider name. Any other provider takes the
                // stored-procedure branch.
                bool isPostgreSql = providerType== "Postgre";

                if (isPostgreSql)
                {
                    // The placeholders are positional, so the seventeen AddParameter calls must
                    // stay in exactly this order. The names given to them do not bind them.
                    const string sql = @"select fnvwr_savetaskinformation(?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
                    var cmd = _dbAccess.GetCommandInstance(sql);

                    cmd.AddParameter("TaskId", task.TaskId);
                    cmd.AddParameter("dossierkey", (object)task.DossierKey ?? DBNull.Value);
                    cmd.AddParameter("submissionNumber", task.SubmissionNumber);
                    cmd.AddParameter("title", task.Title);
                    cmd.AddParameter("description", task.Description);
                    cmd.AddParameter("duedate", (object)task.DueDate ?? DBNull.Value);
                    cmd.AddParameter("createddate", task.CreatedDate);
                    cmd.AddParameter("modifieddate", (object)task.ModifiedDate ?? DBNull.Value);
                    cmd.AddParameter("creator", (object)task.Creator ?? DBNull.Value);
                    cmd.AddParameter("leader", (object)task.Leader ?? DBNull.Value);
                    cmd.AddParameter("delegator", (object)task.Delegator ?? DBNull.Value);
                    // Priority and category are nullable enums sent as their integer value, or as
                    // DBNull when they have no value.
                    cmd.AddParameter("priority", task.Priority.HasValue ? (int)task.Priority.Value : (object)DBNull.Value);
                    cmd.AddParameter("category", task.Category.HasValue ? (int)task.Category.Value : (object)DBNull.Value);
                    cmd.AddParameter("status", task.Status);
                    cmd.AddParameter("rfilinkid", (object)task.RfiLinkId ?? DBNull.Value);
                    cmd.AddParameter("escalator", (object)task.Escalator ?? DBNull.Value);
                    // The PostgreSQL function receives the boolean itself. The stored-procedure
                    // branch sends 1 or 0 instead.
                    cmd.AddParameter("autoassign", task.AutoAssign);
                    // The function reports the task id as the first column of the first row. If no
                    // row comes back, or the value is null, TaskId keeps its old value and the
                    // check after the branches decides.
                    var dt = _dbAccess.ExecuteQuery(cmd);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        var v = dt.Rows[0][0];
                        if (v != DBNull.Value && v != null)
                            task.TaskId = Convert.ToInt64(v);
                    }
                }
                else
                {
                    // Takes the same parameters in the same order as the PostgreSQL call. The id
                    // comes back through the TaskIdOut output parameter, not a result set.
                    var cmd = _dbAccess.GetCommandInstance("spVWRSaveTaskInformation");
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.AddParameter("TaskId", task.TaskId);
                    cmd.AddParameter("dossierkey", (object)task.DossierKey ?? DBNull.Value);
                    cmd.AddParameter("submissionNumber", task.SubmissionNumber);
                    cmd.AddParameter("title", task.Title);
                    cmd.AddParameter("description", task.Description);
                    cmd.AddParameter("duedate", (object)task.DueDate ?? DBNull.Value);
                    cmd.AddParameter("createddate", task.CreatedDate);
                    cmd.AddParameter("modifieddate", (object)task.ModifiedDate ?? DBNull.Value);
                    cmd.AddParameter("creator", (object)task.Creator ?? DBNull.Value);
                    cmd.AddParameter("leader", (object)task.Leader ?? DBNull.Value);
                    cmd.AddParameter("delegator", (object)task.Delegator ?? DBNull.Value);
                    cmd.AddParameter("priority", task.Priority.HasValue ? (int)task.Priority.Value : (object)DBNull.Value);
                    cmd.AddParameter("category", task.Category.HasValue ? (int)task.Category.Value : (object)DBNull.Value);
                    cmd.AddParameter("status", task.Status);
                    cmd.AddParameter("rfilinkid", (object)task.RfiLinkId ?? DBNull.Value);
                    cmd.AddParameter("escalator", (object)task.Escalator ?? DBNull.Value);
                    cmd.AddParameter("autoassign", task.AutoAssign ? 1 : 0);
                    cmd.AddOutParameter("TaskIdOut", 0L);

                    _dbAccess.ExecuteNonQuery(cmd);
                    // Reads the output parameter only after ExecuteNonQuery has run the procedure.
                    var outValue = cmd.GetOuputParamValue();
                    if (outValue != null && outValue != DBNull.Value)
                        task.TaskId = Convert.ToInt64(outValue);
                }

                // Every child save below keys its rows on this id, so a missing or non-positive id
                // aborts the save here. The catch block turns it into a failed result.
                if (task.TaskId <= 0)
                    throw new Exception("Failed to retrieve task id from spVWRSaveTaskInformation.");
                var taskId = task.TaskId;
                // Runs the children in this order. Each helper receives the resolved id rather
                // than reading it from the model.
                SaveAssignments(model.Assignments, model.Attachments, taskId, isPostgreSql);
                SaveHistoryTask(model, taskId, isNewTask, description);
                SaveTaskRelated(taskId, model.RelatedTasks, isNewTask);
                SaveLinkRFI(taskId, model.RfiLinks, isNewTask);

                // Success is reported only after every child save has finished without throwing.
                result.Success = true;
                result.TaskId = taskId;
                return result;
            }
            catch (Exception ex)
            {
                // Logs the full exception but returns only its message. Any rows written before
                // the failure are not undone here.
                _log.Error("Failed to save task information.", ex);
                result.Message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Each relation is stored as two rows, one per direction. For task 5 linked to task 9, one
        /// row has TaskId 5 and AssignmentId 9, and its mirror has TaskId 9 and AssignmentId 5.
        /// Items flagged neither for delete nor for add are skipped on existing tasks.
        /// </summary>
        private void SaveTaskRelated(long taskId, List<RelatedTaskModel> RelatedTasks, bool isNewTask)
        {
            foreach (var item in RelatedTasks)
            {
                // Set before the mirror is built so that the mirror's AssignmentId carries the
                // saved id even when the task was just created.
                item.TaskId = taskId;

                var reverseRelatedTask = new RelatedTaskModel
                {
                    TaskId = item.AssignmentId,
                    AssignmentId = item.TaskId,
                    UpdatedBy = item.UpdatedBy,
                    CreatedDate = item.CreatedDate,
                    ModifiedDate = item.ModifiedDate
                };

                if (item.IsDelete)
                {
                    // Deletes the item's own row by id. It then finds the mirror by listing the
                    // other task's relations and picking the one that points back at this task.
                    // When no mirror is found, 0 is passed to DeleteRelatedTask.
                    DeleteRelatedTask(item.RelatedTaskId);
                    DeleteRelatedTask(GetRelatedTasks(reverseRelatedTask.TaskId).FirstOrDefault(r => r.AssignmentId == reverseRelatedTask.AssignmentId)?.RelatedTaskId ?? 0);
                    continue;
                }

                // On a new task every incoming link is inserted, because none of them exists yet.
                // On an existing task only those flagged IsAddNew are inserted.
                if (item.IsAddNew || isNewTask)
                {
                    AddRelatedTask(item);
                    AddRelatedTask(reverseRelatedTask);
                }
            }

        }
        /// <summary>
        /// Applies the RFI links one way only. Deletions are by RfiLinkId, and inserts happen for
        /// flagged items or for every item when the task is new. Other items are left untouched.
        /// </summary>
        private void SaveLinkRFI(long taskId, List<TaskRfiLinkModel> Relatedlink, bool isNewTask)
        {
            foreach (var item in Relatedlink)
            {
                item.TaskId = taskId;

                if (item.IsDelete)
                {
                    RemoveRfiLink(item.RfiLinkId);
                    continue;
                }

                if (item.IsAddNew || isNewTask)
                {
                    AddRfiLink(item);
                }
            }
        }

        /// <summary>
        /// Reconciles the task's assignments. Stored assignments that are not in the incoming list
        /// are deleted first. Each incoming one is then saved through the provider-specific
        /// routine, and its attachments are saved once it has an id. The same attachments list is
        /// passed for every assignment, and SaveAttachments filters it per assignment.
        /// </summary>
        private void SaveAssignments(
            IEnumerable<TaskAssignmentModel> assignments,
            IEnumerable<TaskAttachmentModel> attachments,
            long taskId,
            bool isPostgreSql)
        {
            // Runs before the saves so that the incoming set holds only ids that already existed.
            // New assignments still have id 0 and cannot be mistaken for stored rows. For example,
            // if rows 10, 11 and 12 are stored and 11 plus a new item arrive, then 10 and 12 are
            // deleted.
            DeleteMissingAssignments(assignments, taskId);

            // A null list saves nothing. The delete step above treats null as empty, so all stored
            // assignments for the task are removed.
            foreach (var assignment in assignments ?? new List<TaskAssignmentModel>())
            {
                if (assignment.CreatedDate == default)
                    assignment.CreatedDate = DateTime.Now;

                assignment.TaskId = taskId;

                // Mirrors the task save: a positional function call that returns the id in a row,
                // or a stored procedure with an AssignmentIdOut output parameter. The parameter
                // order must match the placeholders.
                if (isPostgreSql)
                {
                    const string sql = @"select fnvwr_savetaskassignment(?,?,?,?,?,?,?,?,?,?)";
                    var cmd = _dbAccess.GetCommandInstance(sql);
                    cmd.AddParameter("AssignmentId", assignment.AssignmentId);
                    cmd.AddParameter("taskid", assignment.TaskId);
                    cmd.AddParameter("description", assignment.Description);
                    cmd.AddParameter("duedate", (object)assignment.DueDate ?? DBNull.Value);
                    cmd.AddParameter("createddate", assignment.CreatedDate);
                    cmd.AddParameter("assignmodule", assignment.AssignModule);
                    cmd.AddParameter("assignto", (object)assignment.AssignTo ?? DBNull.Value);
                    cmd.AddParameter("attachmentid", (object)assignment.AttachmentId ?? DBNull.Value);
                    cmd.AddParameter("priority", assignment.Priority.HasValue ? (int)assignment.Priority.Value : (object)DBNull.Value);
                    cmd.AddParameter("status", assignment.Status);

                    var dt = _dbAccess.ExecuteQuery(cmd);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        var v = dt.Rows[0][0];
                        if (v != DBNull.Value && v != null)
                            assignment.AssignmentId = Convert.ToInt64(v);
                    }
                }
                else
                {
                    var cmd = _dbAccess.GetCommandInstance("spVWRSaveTaskAssignment");
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.AddParameter("AssignmentId", assignment.AssignmentId);
                    cmd.AddParameter("taskid", assignment.TaskId);
                    cmd.AddParameter("description", assignment.Description);
                    cmd.AddParameter("duedate", (object)assignment.DueDate ?? DBNull.Value);
                    cmd.AddParameter("createddate", assignment.CreatedDate);
                    cmd.AddParameter("assignmodule", assignment.AssignModule);
                    cmd.AddParameter("assignto", (object)assignment.AssignTo ?? DBNull.Value);
                    cmd.AddParameter("attachmentid", (object)assignment.AttachmentId ?? DBNull.Value);
                    cmd.AddParameter("priority", assignment.Priority.HasValue ? (int)assignment.Priority.Value : (object)DBNull.Value);
                    cmd.AddParameter("status", assignment.Status);
                    cmd.AddOutParameter("AssignmentIdOut", 0L);

                    _dbAccess.ExecuteNonQuery(cmd);
                    var outValue = cmd.GetOuputParamValue();
                    if (outValue != null && outValue != DBNull.Value)
                        assignment.AssignmentId = Convert.ToInt64(outValue);
                }

                // Attachments are keyed to the assignment id, so an assignment without one aborts
                // the whole task save.
                if (assignment.AssignmentId <= 0)
                    throw new Exception("Failed to retrieve assignment id from spVWRSaveTaskAssignment.");

                SaveAttachments(attachments, assignment, taskId);
            }
        }

        /// <summary>
        /// Deletes the stored assignments of the task whose ids are not among the positive incoming
        /// ids, together with their attachments. It does nothing without an accessor or a positive
        /// task id, or when the task has no stored assignments.
        /// </summary>
        private void DeleteMissingAssignments(IEnumerable<TaskAssignmentModel> assignments, long taskId)
        {
            if (_dbAccess == null || taskId <= 0)
                return;

            // Null entries and ids of 0 or below are ignored here. Such items are new and have
            // nothing to protect from deletion.
            var incomingAssignmentIds = new HashSet<long>(
                (assignments ?? new List<TaskAssignmentModel>())
                    .Where(assignment => assignment != null && assignment.AssignmentId > 0)
                    .Select(assignment => assignment.AssignmentId));

            const string queryAssignmentIds = @"SELECT assignmentid FROM vwr_taskassignment WHERE taskid = ?";
            var queryCmd = _dbAccess.GetCommandInstance(queryAssignmentIds);
            queryCmd.AddParameter("taskid", taskId);
            var dbAssignmentIds = _dbAccess.ExecuteQuery(queryCmd);
            if (dbAssignmentIds == null || dbAssignmentIds.Rows.Count == 0)
                return;

            foreach (DataRow row in dbAssignmentIds.Rows)
            {
                if (row == null)
                    continue;

                var assignmentValue = row["assignmentid"];
                if (assignmentValue == null || assignmentValue == DBNull.Value)
                    continue;

                var assignmentId = Convert.ToInt64(assignmentValue);
                if (assignmentId <= 0 || incomingAssignmentIds.Contains(assignmentId))
                    continue;

                // Attachment rows for the assignment are removed before the assignment row itself,
                // so none are left referring to a deleted assignment.
                const string deleteAttachments = @"DELETE FROM vwr_taskattachment WHERE assignmentid = ?";
                _dbAccess.ExecuteNonQuery(deleteAttachments, new List<DbParameter>
                {
                    new DbParameter { Name = "assignmentid", Value = assignmentId }
                });

                const string deleteAssignment = @"DELETE FROM vwr_taskassignment WHERE assignmentid = ?";
                _dbAccess.ExecuteNonQuery(deleteAssignment, new List<DbParameter>
                {
                    new DbParameter { Name = "assignmentid", Value = assignmentId }
                });
            }
        }

        /// <summary>
        /// Saves the attachments in the shared list that belong to one assignment. Stored
        /// attachments of that assignment that are absent from the list are deleted first. New ones
        /// are then inserted and existing ones updated.
        /// </summary>
        private void SaveAttachments(IEnumerable<TaskAttachmentModel> attachments, TaskAssignmentModel assignment, long taskId)
        {
            DeleteMissingAttachments(attachments, assignment);

            foreach (var attachment in attachments ?? new List<TaskAttachmentModel>())
            {
                // An attachment belongs to the assignment when their ids match. Failing that, it
                // belongs when both client keys are non-blank and equal ignoring case. The key
                // match lets attachments reach an assignment that had no id when the client built
                // them, for example keys "a1" and "A1".
                var attachmentMatchesAssignment = attachment.AssignmentId == assignment.AssignmentId;
                if (!attachmentMatchesAssignment &&
                    !string.IsNullOrWhiteSpace(attachment.AssignmentClientKey) &&
                    !string.IsNullOrWhiteSpace(assignment.ClientKey))
                {
                    attachmentMatchesAssignment = string.Equals(
                        attachment.AssignmentClientKey,
                        assignment.ClientKey,
                        StringComparison.OrdinalIgnoreCase);
                }

                if (!attachmentMatchesAssignment)
                {
                    continue;
                }

                // Skips entries that have neither new content nor a stored id, since there is
                // nothing to insert or update.
                if ((attachment.FileContent == null || attachment.FileContent.Length == 0) &&
                    attachment.AttachmentId <= 0)
                {
                    continue;
                }

                if (attachment.CreatedDate == default)
                    attachment.CreatedDate = DateTime.Now;

                // Rebinds the attachment to the saved task and assignment ids. An attachment
                // matched by client key thus gets the assignment's real id.
                attachment.TaskId = taskId;
                attachment.AssignmentId = assignment.AssignmentId;

                // A non-positive AttachmentId means a new row. Because of the check above, it
                // reaches the insert only when it carries file content.
                if (attachment.AttachmentId <= 0)
                {
                    if (attachment.FileContent == null || attachment.FileContent.Length == 0)
                    {
                        continue;
                    }

                    const string insertSql = @"INSERT INTO vwr_taskattachment
						(taskid, assignmentid, filename,
						 filecontent, fileextension, filesize,
						 createdby, createddate)
						VALUES (?,?,?,?,?,?,?,?)";

                    var insertParams = new List<DbParameter>
                    {
                        new DbParameter { Name = "taskid", Value = taskId },
                        new DbParameter { Name = "assignmentid", Value = assignment.AssignmentId },
                        new DbParameter { Name = "filename", Value = attachment.FileName },
                        new DbParameter { Name = "filecontent", Value = attachment.FileContent },
                        new DbParameter { Name = "fileextension", Value = attachment.FileExtension },
                        new DbParameter { Name = "filesize", Value = (object)attachment.FileSize ?? DBNull.Value },
                        new DbParameter { Name = "createdby", Value = (object)attachment.CreatedBy ?? DBNull.Value },
                        new DbParameter { Name = "createddate", Value = attachment.CreatedDate }
                    };

                    _dbAccess.ExecuteNonQuery(insertSql, insertParams);
                }
                else
                {
                    // Without new bytes, the update leaves filecontent out, so metadata-only edits
                    // keep the stored file. The parameter list below follows the same condition so
                    // the positional values line up with whichever statement was chosen.
                    var hasNewFileContent = attachment.FileContent != null && attachment.FileContent.Length > 0;
                    var sql = hasNewFileContent
                        ? @"UPDATE vwr_taskattachment SET
							taskid = ?,
							assignmentid = ?,
							filename = ?,
							filecontent = ?,
							fileextension = ?,
							filesize = ?,
							createdby = ?,
							createddate = ?
							WHERE attachmentid = ?"
                        : @"UPDATE vwr_taskattachment SET
							taskid = ?,
							assignmentid = ?,
							filename = ?,
							fileextension = ?,
							filesize = ?,
							createdby = ?,
							createddate = ?
							WHERE attachmentid = ?";

                    var updateParams = new List<DbParameter>
                    {
                        new DbParameter { Name = "taskid", Value = taskId },
                        new DbParameter { Name = "assignmentid", Value = assignment.AssignmentId },
                        new DbParameter { Name = "filename", Value = attachment.FileName }
                    };

                    if (hasNewFileContent)
                    {
                        updateParams.Add(new DbParameter { Name = "filecontent", Value = attachment.FileContent });
                    }

                    updateParams.Add(new DbParameter { Name = "fileextension", Value = attachment.FileExtension });
                    updateParams.Add(new DbParameter { Name = "filesize", Value = (object)attachment.FileSize ?? DBNull.Value });
                    updateParams.Add(new DbParameter { Name = "createdby", Value = (object)attachment.CreatedBy ?? DBNull.Value });
                    updateParams.Add(new DbParameter { Name = "createddate", Value = attachment.CreatedDate });
                    updateParams.Add(new DbParameter { Name = "attachmentid", Value = attachment.AttachmentId });

                    _dbAccess.ExecuteNonQuery(sql, updateParams);
                }
            }
        }

        /// <summary>
        /// Deletes the stored attachments of one assignment whose ids are not among the positive
        /// ids of incoming attachments that match it. Matching uses the same id-or-client-key rule
        /// as SaveAttachments.
        /// </summary>
        private void DeleteMissingAttachments(IEnumerable<TaskAttachmentModel> attachments, TaskAssignmentModel assignment)
        {
            // Returns early when the assignment id is not positive, since no stored attachments
            // can belong to it.
            if (_dbAccess == null || assignment?.AssignmentId <= 0)
                return;

            var incomingAttachmentIds = new HashSet<long>();
            foreach (var attachment in attachments ?? new List<TaskAttachmentModel>())
            {
                if (attachment == null || attachment.AttachmentId <= 0)
                    continue;

                // Runs before SaveAttachments rewrites AssignmentId. A stored attachment matched
                // only by client key is therefore still counted as kept.
                var attachmentMatchesAssignment = attachment.AssignmentId == assignment.AssignmentId;
                if (!attachmentMatchesAssignment &&
                    !string.IsNullOrWhiteSpace(attachment.AssignmentClientKey) &&
                    !string.IsNullOrWhiteSpace(assignment.ClientKey))
                {
                    attachmentMatchesAssignment = string.Equals(
                        attachment.AssignmentClientKey,
                        assignment.ClientKey,
                        StringComparison.OrdinalIgnoreCase);
                }

                if (!attachmentMatchesAssignment)
                    continue;

                incomingAttachmentIds.Add(attachment.AttachmentId);
            }

            const string queryAttachmentIds = @"SELECT attachmentid FROM vwr_taskattachment WHERE assignmentid = ?";
            var queryCmd = _dbAccess.GetCommandInstance(queryAttachmentIds);
            queryCmd.AddParameter("assignmentid", assignment.AssignmentId);
            var dbAttachmentIds = _dbAccess.ExecuteQuery(queryCmd);
            if (dbAttachmentIds == null || dbAttachmentIds.Rows.Count == 0)
                return;

            foreach (DataRow row in dbAttachmentIds.Rows)
            {
                if (row == null)
                    continue;

                var attachmentValue = row["attachmentid"];
                if (attachmentValue == null || attachmentValue == DBNull.Value)
                    continue;

                var attachmentId = Convert.ToInt64(attachmentValue);
                // Only stored ids that are positive and absent from the incoming set are deleted.
                // An empty incoming set removes every attachment of the assignment.
                if (attachmentId <= 0 || incomingAttachmentIds.Contains(attachmentId))
                    continue;

                const string deleteAttachment = @"DELETE FROM vwr_taskattachment WHERE attachmentid = ?";
                _dbAccess.ExecuteNonQuery(deleteAttachment, new List<DbParameter>
                {
                    new DbParameter { Name = "attachmentid", Value = attachmentId }
                });
            }
        }

        /// <summary>
        /// Inserts only history entries that have no id yet (HistoryId of 0 or below). Existing
        /// entries are never updated, and new ids are not read back into the models. UpdatedDate is
        /// filled in when unset.
        /// </summary>
        private void SaveHistory(IEnumerable<TaskHistoryModel> historyItems, long taskId)
        {
            foreach (var history in historyItems ?? new List<TaskHistoryModel>())
            {
                if (history.HistoryId > 0)
                    continue;

                if (history.UpdatedDate == default)
                    history.UpdatedDate = DateTime.Now;

                history.TaskId = taskId;

                const string sql = @"INSERT INTO vwr_taskhistory
					(subject, description, taskid,
					 taskaction, updatedby, updateddate, assignmentid)
					VALUES (?,?,?,?,?,?,?)";

                var parameters = new List<DbParameter>
                {
                    new DbParameter { Name = "subject", Value = history.Subject },
                    new DbParameter { Name = "description", Value = history.Description },
                    new DbParameter { Name = "taskid", Value = taskId },
                    new DbParameter { Name = "taskaction", Value = history.TaskAction },
                    new DbParameter { Name = "updatedby", Value = (object)history.UpdatedBy ?? DBNull.Value },
                    new DbParameter { Name = "updateddate", Value = history.UpdatedDate },
                    new DbParameter { Name = "assignmentid", Value = (object)history.AssignmentId ?? DBNull.Value }
                };

                _dbAccess.ExecuteNonQuery(sql, parameters);
            }
        }

        /// <summary>
        /// Inserts related-task rows with no id and updates rows that have one, rebinding each to
        /// the given task. Only taskid, updatedby and createddate are written. Unlike
        /// SaveTaskRelated, it writes no mirror row.
        /// </summary>
        private void SaveRelatedTasks(IEnumerable<TaskRelatedTaskModel> relatedTasks, long taskId)
        {
            foreach (var relatedTask in relatedTasks ?? new List<TaskRelatedTaskModel>())
            {
                if (relatedTask.CreatedDate == default)
                    relatedTask.CreatedDate = DateTime.Now;

                relatedTask.TaskId = taskId;

                if (relatedTask.RelatedTaskId <= 0)
                {
                    const string insertSql = @"INSERT INTO vwr_relatedtask
						(taskid, updatedby, createddate)
						VALUES (?,?,?)";

                    var insertParams = new List<DbParameter>
                    {
                        new DbParameter { Name = "taskid", Value = taskId },
                        new DbParameter { Name = "updatedby", Value = (object)relatedTask.UpdatedBy ?? DBNull.Value },
                        new DbParameter { Name = "createddate", Value = relatedTask.CreatedDate }
                    };

                    _dbAccess.ExecuteNonQuery(insertSql, insertParams);
                }
                else
                {
                    const string updateSql = @"UPDATE vwr_relatedtask SET
						taskid = ?,
						updatedby = ?,
						createddate = ?
						WHERE relatedtaskid = ?";

                    var updateParams = new List<DbParameter>
                    {
                        new DbParameter { Name = "taskid", Value = taskId },
                        new DbParameter { Name = "updatedby", Value = (object)relatedTask.UpdatedBy ?? DBNull.Value },
                        new DbParameter { Name = "createddate", Value = relatedTask.CreatedDate },
                        new DbParameter { Name = "relatedtaskid", Value = relatedTask.RelatedTaskId }
                    };

                    _dbAccess.ExecuteNonQuery(updateSql, updateParams);
                }
            }
        }

        /// <summary>
        /// Delegates to GetTaskDetailsAndHistory with the flag set to false.
        /// </summary>
        public TaskDetailsResult GetTaskInformation(long taskId)
        {
            return GetTaskDetailsAndHistory(taskId, false);
        }

        #endregion
    }
}
