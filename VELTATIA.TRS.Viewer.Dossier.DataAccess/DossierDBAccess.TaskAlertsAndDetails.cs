/*
 * Reads and updates task-management data for dossiers and runs a database-backed notification
 * queue. Most public methods return early with an empty list, null or nothing when the data-access
 * object is missing or a key argument is out of range. They then build a command whose form
 * depends on the connection provider: a function call with ? placeholders for "Postgre", otherwise
 * a stored procedure name. Loading task details runs several queries in turn: the task with its
 * joined dossier and latest validation, then its assignments and attachments, and optionally its
 * history, related tasks and RFI links. Queue items are upserted by dedup key, claimed in batches
 * under a lock owner, then marked sent or failed.
 */
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement;
using VELTATIA.TRS.Viewer.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>
    /// The main class with related methods for Dossier Management process. This class is derived from the GeneralDBAccess and implements IDossierDBAccess. The interface contains all the necessary methods signatures owned by GeneralDBAccess methods. The design involves generic processing methods at the general layer which can be inherited and used by all derived classes for its own purpose with specific SQL statements.
    /// </summary>
    public partial class DossierDBAccess : GeneralDBAccess, IDossierDBAccess, VELTATIA.TRS.Viewer.DataAccess.Interface.IDbTransaction
    {
        /// <summary>
        /// Runs the close-open-tasks routine for one dossier and sequence number. Each returned
        /// task id is then reloaded through GetTaskDetailsAndHistory with includeDetails false, so
        /// every result holds the task, its assignments and its attachments, but no history,
        /// related tasks or RFI links. Each returned task costs three more queries.
        /// </summary>
        public List<Ectd.Entity.TaskManagement.TaskDetailsResult> CloseOpenTasksBySubmission(long dossierKey, string sequenceNumber, string updatedBy)
        {
            var result = new List<Ectd.Entity.TaskManagement.TaskDetailsResult>();
            // Returns an empty list rather than null, so callers can always iterate the result.
            if (_dbAccess == null || dossierKey <= 0 || string.IsNullOrWhiteSpace(sequenceNumber))
            {
                return result;
            }

            var provider = _dbAccess.GetConnectionInstance().Provider;
            var command = GetTaskManagementCommand(
                provider,
                "spVwrCloseOpenTasksBySubmission",
                "select * from fnvwr_close_open_tasks_by_submission(?,?,?)");
            // Parameters are added in the order of the three ? placeholders in the function text,
            // because those placeholders bind by position.
            command.AddParameter("dossier_key", dossierKey);
            command.AddParameter("sequence_number", sequenceNumber);
            // A null updatedBy is sent as DBNull.Value so the database receives SQL NULL.
            command.AddParameter("updated_by", updatedBy ?? (object)DBNull.Value);

            var dt = _dbAccess.ExecuteQuery(command);
            if (dt == null || dt.Rows.Count == 0)
            {
                return result;
            }

            foreach (DataRow row in dt.Rows)
            {
                // GetRowValue matches column names case-insensitively, so "taskid" also finds
                // TaskId or TASKID, whichever casing the provider returns.
                var taskId = Util.Db2Long(GetRowValue(row, "taskid"));
                // Rows whose converted task id is zero or negative are skipped and get no detail
                // lookup.
                if (taskId <= 0)
                {
                    continue;
                }

                result.Add(GetTaskDetailsAndHistory(taskId, false));
            }

            return result;
        }

        /// <summary>
        /// Sets the escalator user on one task. It does nothing when either id is not positive, and
        /// it reports no outcome to the caller.
        /// </summary>
        public void UpdateTaskEscalator(long taskId, long escalatorUserId, string updatedBy)
        {
            if (_dbAccess == null || taskId <= 0 || escalatorUserId <= 0)
            {
                return;
            }

            var provider = _dbAccess.GetConnectionInstance().Provider;
            var command = GetTaskManagementCommand(
                provider,
                "spVwrUpdateTaskEscalator",
                "select fnvwr_update_task_escalator(?,?,?)");
            command.AddParameter("task_id", taskId);
            command.AddParameter("escalator_user_id", escalatorUserId);
            command.AddParameter("updated_by", updatedBy ?? (object)DBNull.Value);
            _dbAccess.ExecuteNonQuery(command);
        }

        /// <summary>
        /// Maps every row from the alert-candidates routine into a model, with no filtering here.
        /// Nullable id and date columns go through GetNullableLong and GetNullableDateTime, so a
        /// missing column or SQL NULL becomes null. Text columns go through Db2String.
        /// </summary>
        public List<Ectd.Entity.TaskManagement.TaskAlertCandidateModel> GetTaskAlertCandidates()
        {
            var result = new List<Ectd.Entity.TaskManagement.TaskAlertCandidateModel>();
            if (_dbAccess == null)
            {
                return result;
            }

            var provider = _dbAccess.GetConnectionInstance().Provider;
            var command = GetTaskManagementCommand(
                provider,
                "spVwrGetTaskAlertCandidates",
                "select * from fnvwr_get_task_alert_candidates()");
            var dt = _dbAccess.ExecuteQuery(command);
            // Unlike CloseOpenTasksBySubmission, there is no row-count check here; an empty table
            // simply gives an empty loop.
            if (dt == null)
            {
                return result;
            }

            foreach (DataRow row in dt.Rows)
            {
                // TaskId is read as a plain long while the other ids are nullable, so a NULL
                // taskid becomes whatever Db2Long returns for DBNull.
                result.Add(new Ectd.Entity.TaskManagement.TaskAlertCandidateModel
                {
                    TaskId = Util.Db2Long(GetRowValue(row, "taskid")),
                    DossierKey = GetNullableLong(row, "dossierkey"),
                    SubmissionNumber = Util.Db2String(GetRowValue(row, "submissionnumber")),
                    TaskStatus = Util.Db2String(GetRowValue(row, "taskstatus")),
                    TaskTitle = Util.Db2String(GetRowValue(row, "tasktitle")),
                    TaskDueDate = GetNullableDateTime(row, "taskduedate"),
                    CreatorId = GetNullableLong(row, "creatorid"),
                    LeaderId = GetNullableLong(row, "leaderid"),
                    DelegatorId = GetNullableLong(row, "delegatorid"),
                    EscalatorId = GetNullableLong(row, "escalatorid"),
                    DossierName = Util.Db2String(GetRowValue(row, "dossiername")),
                    AssignmentId = GetNullableLong(row, "assignmentid"),
                    ModuleName = Util.Db2String(GetRowValue(row, "modulename")),
                    ModuleReviewerId = GetNullableLong(row, "modulereviewerid"),
                    ModuleDueDate = GetNullableDateTime(row, "moduleduedate"),
                    ModuleStatus = Util.Db2String(GetRowValue(row, "modulestatus"))
                });
            }
            return result;
        }

        /// <summary>
        /// The provider is compared to "Postgre" ignoring case. For example, "postgre" selects the
        /// function text with the default command type. Any other value, null included, selects the
        /// stored procedure name with CommandType.StoredProcedure.
        /// </summary>
        private IVwrDbCommand GetTaskManagementCommand(string provider, string storedProcedureName, string postgreSqlFunction)
        {
            if (string.Equals(provider, "Postgre", StringComparison.OrdinalIgnoreCase))
            {
                return _dbAccess.GetCommandInstance(postgreSqlFunction);
            }

            var command = _dbAccess.GetCommandInstance(storedProcedureName);
            command.CommandType = CommandType.StoredProcedure;
            return command;
        }

        /// <summary>
        /// Scans the row's table columns one by one, ignoring case, and returns DBNull.Value when
        /// the row, its table or the column is missing. Callers therefore treat an absent column
        /// the same as SQL NULL. Each call is linear in the column count; a candidate row with
        /// sixteen fields makes sixteen scans.
        /// </summary>
        private static object GetRowValue(DataRow row, string columnName)
        {
            if (row == null || row.Table == null)
            {
                return DBNull.Value;
            }

            foreach (DataColumn column in row.Table.Columns)
            {
                if (string.Equals(column.ColumnName, columnName, StringComparison.OrdinalIgnoreCase))
                {
                    return row[column];
                }
            }

            return DBNull.Value;
        }

        private static long? GetNullableLong(DataRow row, string columnName)
        {
            var value = GetRowValue(row, columnName);
            // Both DBNull.Value and null map to null; any other value is converted with Db2Long.
            return value == DBNull.Value || value == null ? null : Util.Db2Long(value);
        }

        private static DateTime? GetNullableDateTime(DataRow row, string columnName)
        {
            var value = GetRowValue(row, columnName);
            // Convert.ToDateTime throws FormatException if the value is a string that is not a
            // date.
            return value == DBNull.Value || value == null ? null : Convert.ToDateTime(value);
        }

        /// <summary>
        /// Queues or updates one notification. An item with a blank DedupKey is dropped without a
        /// database call. The function text has fourteen placeholders, matching the fourteen
        /// parameters added by AddTaskNotificationQueueItemParameters.
        /// </summary>
        public void UpsertTaskNotificationQueue(TaskNotificationQueueItem item)
        {
            if (_dbAccess == null || item == null || string.IsNullOrWhiteSpace(item.DedupKey))
            {
                return;
            }

            var provider = _dbAccess.GetConnectionInstance().Provider;
            var command = GetTaskNotificationQueueCommand(
                provider,
                "spVwrUpsertTaskNotificationQueue",
                "select fnvwr_upsert_task_notification_queue(?,?,?,?,?,?,?,?,?,?,?,?,?,?)");
            AddTaskNotificationQueueItemParameters(command, item);
            _dbAccess.ExecuteNonQuery(command);
        }

        /// <summary>
        /// Claims up to maxRows due queue items for lockOwner and maps the rows it gets back. A
        /// maxRows of zero or less returns an empty list without calling the database.
        /// </summary>
        public List<TaskNotificationQueueItem> ClaimDueTaskNotificationQueueItems(int maxRows, string lockOwner)
        {
            var result = new List<TaskNotificationQueueItem>();
            if (_dbAccess == null || maxRows <= 0)
            {
                return result;
            }

            var provider = _dbAccess.GetConnectionInstance().Provider;
            var command = GetClaimDueTaskNotificationQueueCommand(provider);
            command.AddParameter("max_rows", maxRows);
            // lockOwner is sent both as the lock holder and as the updating user.
            command.AddParameter("locked_by", lockOwner);
            command.AddParameter("updated_by", lockOwner);
            // The current time comes from this process's local clock and is passed as a parameter.
            command.AddParameter("current_datetime", DateTime.Now);

            var dt = _dbAccess.ExecuteQuery(command);
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // MapTaskNotificationQueueItem indexes columns by exact name, so the claim
                    // routine must return every column it reads; a missing one makes the DataRow
                    // indexer throw ArgumentException.
                    result.Add(MapTaskNotificationQueueItem(row));
                }
            }

            return result;
        }

        /// <summary>
        /// Marks one queue item as sent. It does nothing when queueId is not positive.
        /// </summary>
        public void MarkTaskNotificationQueueSent(long queueId, string updatedBy)
        {
            if (_dbAccess == null || queueId <= 0)
            {
                return;
            }

            var provider = _dbAccess.GetConnectionInstance().Provider;
            var command = GetTaskNotificationQueueCommand(
                provider,
                "spVwrMarkTaskNotificationQueueSent",
                "select fnvwr_mark_task_notification_queue_sent(?,?,?,?)");
            // One timestamp feeds both sent_at and updated_date, so the two values are identical.
            var now = DateTime.Now;
            command.AddParameter("queue_id", queueId);
            command.AddParameter("sent_at", now);
            command.AddParameter("updated_date", now);
            command.AddParameter("updated_by", updatedBy ?? (object)DBNull.Value);
            _dbAccess.ExecuteNonQuery(command);
        }

        /// <summary>
        /// Records a delivery failure with the error text and the update time. A null error is
        /// stored as SQL NULL.
        /// </summary>
        public void MarkTaskNotificationQueueFailed(long queueId, string error, string updatedBy)
        {
            if (_dbAccess == null || queueId <= 0)
            {
                return;
            }

            var provider = _dbAccess.GetConnectionInstance().Provider;
            var command = GetTaskNotificationQueueCommand(
                provider,
                "spVwrMarkTaskNotificationQueueFailed",
                "select fnvwr_mark_task_notification_queue_failed(?,?,?,?)");
            command.AddParameter("queue_id", queueId);
            command.AddParameter("last_error", error ?? (object)DBNull.Value);
            command.AddParameter("updated_date", DateTime.Now);
            command.AddParameter("updated_by", updatedBy ?? (object)DBNull.Value);
            _dbAccess.ExecuteNonQuery(command);
        }

        /// <summary>
        /// Uses the same provider rule as GetTaskManagementCommand: function text for "Postgre" in
        /// any casing, otherwise a stored procedure.
        /// </summary>
        private IVwrDbCommand GetTaskNotificationQueueCommand(string provider, string storedProcedureName, string postgreSqlFunction)
        {
            if (string.Equals(provider, "Postgre", StringComparison.OrdinalIgnoreCase))
            {
                return _dbAccess.GetCommandInstance(postgreSqlFunction);
            }

            var command = _dbAccess.GetCommandInstance(storedProcedureName);
            command.CommandType = CommandType.StoredProcedure;
            return command;
        }

        /// <summary>
        /// The claim routine has fixed names. The Postgre text uses select * because the function
        /// returns rows.
        /// </summary>
        private IVwrDbCommand GetClaimDueTaskNotificationQueueCommand(string provider)
        {
            if (string.Equals(provider, "Postgre", StringComparison.OrdinalIgnoreCase))
            {
                return _dbAccess.GetCommandInstance("select * from fnvwr_claim_due_task_notification_queue_items(?,?,?,?)");
            }

            var command = _dbAccess.GetCommandInstance("spVwrClaimDueTaskNotificationQueueItems");
            command.CommandType = CommandType.StoredProcedure;
            return command;
        }

        /// <summary>
        /// Parameters are added in the exact order of the upsert's fourteen placeholders, so
        /// reordering them misaligns every value. Enums are sent as their names, which the Parse
        /// helpers read back. A null message becomes an empty string, while other null references
        /// become SQL NULL.
        /// </summary>
        private static void AddTaskNotificationQueueItemParameters(IVwrDbCommand command, TaskNotificationQueueItem item)
        {
            // A single timestamp is shared by created_date and updated_date.
            var now = DateTime.Now;
            command.AddParameter("event_type", item.EventType.ToString());
            command.AddParameter("notification_type", item.NotificationType.ToString());
            command.AddParameter("task_id", item.TaskId ?? (object)DBNull.Value);
            command.AddParameter("assignment_id", item.AssignmentId ?? (object)DBNull.Value);
            command.AddParameter("recipient_user_id", item.RecipientUserId ?? (object)DBNull.Value);
            command.AddParameter("recipient_username", item.RecipientUserName ?? (object)DBNull.Value);
            command.AddParameter("message", item.Message ?? string.Empty);
            command.AddParameter("execute_at", item.ExecuteAt);
            command.AddParameter("attempt_count", item.AttemptCount);
            command.AddParameter("dedup_key", item.DedupKey);
            command.AddParameter("created_date", now);
            command.AddParameter("created_by", item.CreatedBy ?? (object)DBNull.Value);
            command.AddParameter("updated_date", now);
            command.AddParameter("updated_by", item.UpdatedBy ?? (object)DBNull.Value);
        }

        /// <summary>
        /// SQL NULL maps to defaults. Execute, created and updated dates become DateTime.MinValue,
        /// status becomes Pending, and attempt count becomes 0. Optional ids and the lock and sent
        /// times become null. Status is read as a number through Int16 and cast, whereas event and
        /// notification types are read as text.
        /// </summary>
        private static TaskNotificationQueueItem MapTaskNotificationQueueItem(DataRow row)
        {
            return new TaskNotificationQueueItem
            {
                QueueId = Util.Db2Long(row["queue_id"]),
                EventType = ParseTaskNotificationEventType(Util.Db2String(row["event_type"])),
                NotificationType = ParseTaskNotificationType(Util.Db2String(row["notification_type"])),
                TaskId = row["task_id"] == DBNull.Value ? (long?)null : Util.Db2Long(row["task_id"]),
                AssignmentId = row["assignment_id"] == DBNull.Value ? (long?)null : Util.Db2Long(row["assignment_id"]),
                RecipientUserId = row["recipient_user_id"] == DBNull.Value ? (long?)null : Util.Db2Long(row["recipient_user_id"]),
                RecipientUserName = Util.Db2String(row["recipient_username"]),
                Message = Util.Db2String(row["message"]),
                ExecuteAt = row["execute_at"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["execute_at"]),
                Status = row["status"] == DBNull.Value ? TaskNotificationQueueStatus.Pending : (TaskNotificationQueueStatus)Convert.ToInt16(row["status"]),
                AttemptCount = row["attempt_count"] == DBNull.Value ? 0 : Convert.ToInt32(row["attempt_count"]),
                LastError = Util.Db2String(row["last_error"]),
                LockedBy = Util.Db2String(row["locked_by"]),
                LockedAt = row["locked_at"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row["locked_at"]),
                SentAt = row["sent_at"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row["sent_at"]),
                DedupKey = Util.Db2String(row["dedup_key"]),
                CreatedDate = row["created_date"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["created_date"]),
                CreatedBy = Util.Db2String(row["created_by"]),
                UpdatedDate = row["updated_date"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["updated_date"]),
                UpdatedBy = Util.Db2String(row["updated_by"])
            };
        }

        /// <summary>
        /// Parses without regard to case, so "taskassigned" gives TaskAssigned. Unrecognised or
        /// null text also falls back to TaskAssigned, which hides bad values.
        /// </summary>
        private static TaskNotificationEventType ParseTaskNotificationEventType(string eventType)
        {
            return Enum.TryParse(eventType, true, out TaskNotificationEventType parsed)
                ? parsed
                : TaskNotificationEventType.TaskAssigned;
        }

        /// <summary>
        /// Same rule for the notification type, falling back to Email when the text does not parse.
        /// </summary>
        private static TaskNotificationType ParseTaskNotificationType(string eventType)
        {
            return Enum.TryParse(eventType, true, out TaskNotificationType parsed)
                ? parsed
                : TaskNotificationType.Email;
        }

        /// <summary>
        /// Get Task details and History for taskid
        /// </summary>
        /// <param name="taskId">taskid</param>
        /// <returns>Task details and History</returns>
        public Ectd.Entity.TaskManagement.TaskDetailsResult GetTaskDetailsAndHistory(long taskId)
        {
            // The public overload always loads the full detail set: history, related tasks and RFI
            // links.
            return GetTaskDetailsAndHistory(taskId, true);
        }

        /// <summary>
        /// Get task attachment by attachment id
        /// </summary>
        /// <param name="attachmentId">attachment id</param>
        /// <returns>Task attachment model</returns>
        public Ectd.Entity.TaskManagement.TaskAttachmentModel GetTaskAttachment(long attachmentId)
        {
            // Returns null, not an empty model, for a missing data-access object, a non-positive
            // id or no matching row.
            if (_dbAccess == null || attachmentId <= 0)
            {
                return null;
            }

            // Plain parameterised SQL with no provider branch, unlike the queue and
            // task-management commands.
            var sqlCommand = "SELECT * FROM vwr_taskattachment WHERE attachmentid = ?";
            var command = _dbAccess.GetCommandInstance(sqlCommand);
            command.AddParameter("attachmentid", attachmentId);
            var attachmentData = _dbAccess.ExecuteQuery(command);
            
            if (attachmentData == null || attachmentData.Rows.Count == 0)
            {
                return null;
            }

            // Only the first row is used. This path maps with MapAttachmentWithContent, whereas
            // the detail loader maps its attachments with MapAttachment.
            return MapAttachmentWithContent(attachmentData.Rows[0]);
        }

        /// <summary>
        /// Get Task details and History for taskid
        /// </summary>
        /// <param name="taskId">taskid</param>
        /// <returns>Task details and History</returns>
        private Ectd.Entity.TaskManagement.TaskDetailsResult GetTaskDetailsAndHistory(long taskId, bool includeDetails)
        {
            // Without a data-access object, the result is empty and no Task is set.
            if (_dbAccess == null)
            {
                return new Ectd.Entity.TaskManagement.TaskDetailsResult();
            }

            var result = new Ectd.Entity.TaskManagement.TaskDetailsResult();

            // Left joins keep the task even when no dossier, repository, submission or validation
            // row matches; those columns are then NULL. The submission is matched on both dossier
            // key and sequence number. The derived table vs keeps only each submission's
            // validation with the latest ValidationDate. If two validations share that date, the
            // task appears on more than one row.
            var sqlCommand = @"SELECT t.*, 
				d.DossierName AS DossierName,
				d.DossierType AS DossierType,
				s.DossierType AS SeqDossierType,
				r.ArchiveType AS ArchiveType,
				r.ArchivePath AS ArchivePath,
				s.SubmissionKey AS SubmissionKey,
				vs.ValidationKey AS ValidationKey,
				vs.ValidationStatus AS ValidationStatus
			FROM vwr_task t
			LEFT JOIN VWR_ArchiveDossier d
				ON d.DossierKey = t.dossierkey
			LEFT JOIN VWR_ArchiveRepository r
				ON r.RepositoryKey = d.RepositoryKey
			LEFT JOIN VWR_Indx_Submission s
				ON s.DossierKey = t.dossierkey
				AND s.SequenceNumber = t.submissionNumber
			LEFT JOIN (
				SELECT v.SubmissionKey AS SubmissionKey,
					v.ValidationKey AS ValidationKey,
					v.ValidationStatus AS ValidationStatus
				FROM VWR_Indx_ValidateSubmission v
				INNER JOIN (
					SELECT SubmissionKey AS SubmissionKey,
						MAX(ValidationDate) AS MaxValidationDate
					FROM VWR_Indx_ValidateSubmission
					GROUP BY SubmissionKey
				) mv
					ON mv.SubmissionKey = v.SubmissionKey
					AND mv.MaxValidationDate = v.ValidationDate
			) vs
				ON vs.SubmissionKey = s.SubmissionKey
			WHERE t.taskid = ?";

            var command = _dbAccess.GetCommandInstance(sqlCommand);
            command.AddParameter("taskid", taskId);
            var taskData = _dbAccess.ExecuteQuery(command);
            // With no task row, the result is returned with Task unset and nothing else loaded.
            if (taskData == null || taskData.Rows.Count == 0)
            {
                return result;
            }

            // Only the first row is mapped, which also drops any duplicate rows from the
            // latest-validation join.
            result.Task = MapTask(taskData.Rows[0]);

            var assignmentSql = "SELECT * FROM vwr_taskassignment WHERE taskid = ?";
            var assignmentCommand = _dbAccess.GetCommandInstance(assignmentSql);
            assignmentCommand.AddParameter("taskid", taskId);
            var assignmentData = _dbAccess.ExecuteQuery(assignmentCommand);
            if (assignmentData != null)
            {
                foreach (DataRow row in assignmentData.Rows)
                {
                    result.Assignments.Add(MapAssignment(row));
                }
            }

            // Collects attachments tied directly to the task or to any of its assignments. For
            // example, an attachment with only an assignmentid of that task is still included.
            var attachmentSql = @"SELECT * FROM vwr_taskattachment
					WHERE taskid = ?
					OR assignmentid IN
					(SELECT assignmentid FROM vwr_taskassignment WHERE taskid = ?)";
            var attachmentCommand = _dbAccess.GetCommandInstance(attachmentSql);
            // The query has two ? placeholders and binds by position, so taskId is added twice;
            // the repeated name does not merge them.
            attachmentCommand.AddParameter("taskid", taskId);
            attachmentCommand.AddParameter("taskid", taskId);
            var attachmentData = _dbAccess.ExecuteQuery(attachmentCommand);
            if (attachmentData != null)
            {
                foreach (DataRow row in attachmentData.Rows)
                {
                    result.Attachments.Add(MapAttachment(row));
                }
            }

            // When includeDetails is false, as in CloseOpenTasksBySubmission, the history query
            // and the related-task and RFI lookups are skipped.
            if (includeDetails)
            {
                // History is ordered newest first by updateddate.
                var historySql = "SELECT * FROM vwr_taskhistory WHERE taskid = ? ORDER BY updateddate DESC";
                var historyCommand = _dbAccess.GetCommandInstance(historySql);
                historyCommand.AddParameter("taskid", taskId);
                var historyData = _dbAccess.ExecuteQuery(historyCommand);
                if (historyData != null)
                {
                    foreach (DataRow row in historyData.Rows)
                    {
                        result.History.Add(MapHistory(row));
                    }
                }

                result.RelatedTasks = GetRelatedTasks(taskId);

                result.RfiLinks = GetLinkRFI(taskId);
            }

            return result;
        }
    }
}
