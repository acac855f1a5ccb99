/*
 * Turns task-related data rows into task, assignment, attachment, history and related-task models,
 * reads task and history rows through the shared _dbAccess, and builds and stores HTML history
 * text. A caller builds a description with GenerateStringHistoryCreate or
 * GenerateStringHistoryUpdate and passes it to SaveHistoryTask, which inserts one row into
 * vwr_taskhistory. GetTaskHistoryById and GetHistoryByTaskId read those rows back newest first
 * through MapHistory. In the history text, field values are HTML-encoded before they are joined
 * with <br/> tags. The mappers turn DBNull into null for nullable fields and into
 * DateTime.MinValue for created and updated dates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using Newtonsoft.Json;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
	public partial class DossierDBAccess : GeneralDBAccess, IDossierDBAccess, VELTATIA.TRS.Viewer.DataAccess.Interface.IDbTransaction
	{
		/// <summary>
		/// Optional columns are checked with Columns.Contains, so one mapper serves result sets
		/// with or without the submission, archive, validation and dossier-name columns. Columns
		/// read directly, such as taskid, title, status and priority, must be present, or the
		/// DataRow indexer throws ArgumentException. A DBNull title, description or status becomes
		/// an empty string, because DBNull.ToString() is empty. Priority and Category are cast from
		/// integers, so a number not defined in the enum still maps without error.
		/// </summary>
		private static TaskModel MapTask(DataRow row)
		{
			string seqDossierType = row.Table.Columns.Contains("SeqDossierType")
				? row["SeqDossierType"]?.ToString()
				: null;
			// SeqDossierType wins when it has text. When that column is missing or holds DBNull,
			// which becomes "", the value falls back to DossierType.
			if (string.IsNullOrEmpty(seqDossierType))
			{
				seqDossierType = row.Table.Columns.Contains("DossierType") ? row["DossierType"]?.ToString() : null;
			}

			return new TaskModel
			{
				TaskId = Convert.ToInt64(row["taskid"]),
				DossierKey = row["dossierkey"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["dossierkey"]),
				SubmissionNumber = row["submissionNumber"]?.ToString(),
				SubmissionKey = (!row.Table.Columns.Contains("SubmissionKey") || row["SubmissionKey"] == DBNull.Value)
					? null
					: Convert.ToInt64(row["SubmissionKey"]),
				DossierName = row.Table.Columns.Contains("DossierName") ? row["DossierName"]?.ToString() : null,
				DossierType = seqDossierType,
				ArchivePath = row.Table.Columns.Contains("ArchivePath") ? row["ArchivePath"]?.ToString() : null,
				ArchiveType = row.Table.Columns.Contains("ArchiveType") ? row["ArchiveType"]?.ToString() : null,
				ValidationKey = (!row.Table.Columns.Contains("ValidationKey") || row["ValidationKey"] == DBNull.Value)
					? null
					: Convert.ToInt64(row["ValidationKey"]),
				ValidationStatus = row.Table.Columns.Contains("ValidationStatus")
					? row["ValidationStatus"]?.ToString()
					: null,
				Title = row["title"]?.ToString(),
				Description = row["description"]?.ToString(),
				DueDate = row["duedate"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row["duedate"]),
				CreatedDate = row["createddate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["createddate"]),
				ModifiedDate = row["modifieddate"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row["modifieddate"]),
				Creator = row["creator"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["creator"]),
				Leader = row["leader"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["leader"]),
				Delegator = row["delegator"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["delegator"]),
				Priority = row["priority"] == DBNull.Value
					? null
					: (TaskPriority)Convert.ToInt32(row["priority"]),
				Category = row["category"] == DBNull.Value
					? null
					: (TaskCategory)Convert.ToInt32(row["category"]),
				Status = row["status"]?.ToString(),
				RfiLinkId = row["rfilinkid"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["rfilinkid"]),
				Escalator = row["escalator"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["escalator"]),
				AutoAssign = row["autoassign"] != DBNull.Value && Convert.ToBoolean(row["autoassign"])
			};
		}

		/// <summary>
		/// Every column is required. DBNull in description, assignmodule or status becomes "",
		/// while the nullable numeric and date fields become null.
		/// </summary>
		private static TaskAssignmentModel MapAssignment(DataRow row)
		{
			return new TaskAssignmentModel
			{
				AssignmentId = Convert.ToInt64(row["assignmentid"]),
				TaskId = Convert.ToInt64(row["taskid"]),
				Description = row["description"]?.ToString(),
				DueDate = row["duedate"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row["duedate"]),
				CreatedDate = row["createddate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["createddate"]),
				AssignModule = row["assignmodule"]?.ToString(),
				AssignTo = row["assignto"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["assignto"]),
				AttachmentId = row["attachmentid"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["attachmentid"]),
				Priority = row["priority"] == DBNull.Value
					? null
					: (TaskPriority)Convert.ToInt32(row["priority"]),
				Status = row["status"]?.ToString()
			};
		}

		/// <summary>
		/// Does not read filecontent, so it can map queries that leave out the binary column.
		/// CreatedBy is checked explicitly so that DBNull gives null rather than "".
		/// </summary>
		private static TaskAttachmentModel MapAttachment(DataRow row)
		{
			return new TaskAttachmentModel
			{
				AttachmentId = Convert.ToInt64(row["attachmentid"]), TaskId = row["taskid"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["taskid"]),
				AssignmentId = row["assignmentid"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["assignmentid"]),
				FileName = row["filename"]?.ToString(),
				FileExtension = row["fileextension"]?.ToString(),
				FileSize = row["filesize"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["filesize"]),
				CreatedBy = row["createdby"] == DBNull.Value ? null : row["createdby"].ToString(),
				CreatedDate = row["createddate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["createddate"])
			};
		}

		/// <summary>
		/// Reuses MapAttachment and adds the bytes. The row must contain a filecontent column
		/// holding binary data, or the indexer or the byte[] cast throws.
		/// </summary>
		private static TaskAttachmentModel MapAttachmentWithContent(DataRow row)
		{
			var attachment = MapAttachment(row);
			attachment.FileContent = row["filecontent"] == DBNull.Value ? null : (byte[])row["filecontent"];
			return attachment;
		}

		/// <summary>
		/// DBNull in updatedby gives null, but DBNull in subject, description or taskaction gives
		/// "". Rows written by SaveHistoryTask always have a null AssignmentId.
		/// </summary>
		private static TaskHistoryModel MapHistory(DataRow row)
		{
			return new TaskHistoryModel
			{
				HistoryId = Convert.ToInt64(row["historyid"]),
				Subject = row["subject"]?.ToString(),
				Description = row["description"]?.ToString(),
				TaskId = Convert.ToInt64(row["taskid"]),
				TaskAction = row["taskaction"]?.ToString(),
				UpdatedBy = row["updatedby"] == DBNull.Value ? null : row["updatedby"].ToString(),
				UpdatedDate = row["updateddate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["updateddate"]),
				AssignmentId = row["assignmentid"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["assignmentid"])
			};
		}

		/// <summary>
		/// A DBNull createddate maps to DateTime.MinValue here, while GetRelatedTasks maps the same
		/// kind of column to null.
		/// </summary>
		private static TaskRelatedTaskModel MapRelated(DataRow row)
		{
			return new TaskRelatedTaskModel
			{
				RelatedTaskId = Convert.ToInt64(row["relatedtaskid"]), TaskId = Convert.ToInt64(row["taskid"]),
				UpdatedBy = row["updatedby"] == DBNull.Value ? null : row["updatedby"].ToString(),
				CreatedDate = row["createddate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["createddate"])
			};
		}

		/// <summary>
		/// Unlike GetHistoryByTaskId, this checks _dbAccess and creates the History list itself.
		/// When _dbAccess is null it returns a bare model without querying.
		/// </summary>
		public TaskHistoriesModel GetTaskHistoryById(long taskId)
		{
			if (_dbAccess == null)
			{
				return new TaskHistoriesModel();
			}

			var response = new TaskHistoriesModel()
			{
				History = new System.Collections.Generic.List<TaskHistoryModel>()
			};

			// The ? placeholder is positional, so the single AddParameter call supplies it
			// regardless of the name "taskid".
			var query = "SELECT * FROM vwr_taskhistory WHERE taskid = ? ORDER BY updateddate DESC";
			var cmd = _dbAccess.GetCommandInstance(query);
			cmd.AddParameter("taskid", taskId);

			var dt = _dbAccess.ExecuteQuery(cmd);
			if (dt != null)
			{
				foreach (System.Data.DataRow row in dt.Rows)
				{
					response.History.Add(MapHistory(row));
				}
			}

			return response;
		}

		/// <summary>
		/// Drops the time and writes month/day/four-digit year, with "_" for no date. The "/" in a
		/// custom format is replaced by the current culture's date separator.
		/// </summary>
		private string FormatHistoryDueDate(DateTime? dueDate)
		{
			return dueDate.HasValue ? dueDate.Value.Date.ToString("MM/dd/yyyy") : "_";
		}

		/// <summary>
		/// Fields other than dueDate pass through unchanged, and a blank value becomes "_". A
		/// dueDate value is reparsed so that any date text is shown in one format. Text that parses
		/// as neither form is returned unchanged.
		/// </summary>
		private string FormatHistoryValue(string field, string value)
		{
			if (!string.Equals(field, "dueDate", StringComparison.OrdinalIgnoreCase))
			{
				return string.IsNullOrWhiteSpace(value) ? "_" : value;
			}

			if (string.IsNullOrWhiteSpace(value))
			{
				return "_";
			}

			// DateTimeOffset is tried first so that a value carrying an offset keeps the date as
			// written in that offset. DateTime.TryParse would convert it to local time, which can
			// move it to another day. Both parses use the current culture.
			if (DateTimeOffset.TryParse(value, out var dateTimeOffsetValue))
			{
				return dateTimeOffsetValue.Date.ToString("MM/dd/yyyy");
			}

			if (DateTime.TryParse(value, out var dateTimeValue))
			{
				return dateTimeValue.Date.ToString("MM/dd/yyyy");
			}

			return value;
		}

		/// <summary>
		/// Only five fields are filled. If no row matches, an otherwise default TaskModel comes
		/// back, and if several rows match, the last one wins. The taskId is formatted into the SQL
		/// text as a number rather than bound as a parameter.
		/// </summary>
		public TaskModel GetTask(long taskId)
		{
			var task = new TaskModel();

			var query = $@"SELECT * FROM vwr_task WHERE taskid = {taskId} ";
			var cmd = _dbAccess.GetCommandInstance(query);
			var dt = _dbAccess.ExecuteQuery(cmd);
			if (dt != null)
			{
				foreach (System.Data.DataRow row in dt.Rows)
				{
					task.CreatedDate = row["createddate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["createddate"]);
					task.ModifiedDate = row["modifieddate"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row["modifieddate"]);
					task.Status = row["status"]?.ToString();
					task.DossierKey = row["dossierkey"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["dossierkey"]);
					task.SubmissionNumber = row["submissionNumber"]?.ToString();
				}
			}

			return task;
		}



		/// <summary>
		/// Produces one HTML fragment for the creation history entry. Only the delegator goes
		/// through GetValue, so a blank delegator shows "_" while other blank fields show nothing.
		/// model.Assignments must be non-null, since Count is read directly.
		/// </summary>
		public string GenerateStringHistoryCreate(TaskSaveModel model)
		{
			var task = model.Task;
			string result = "";

			string response = $"{EncodeHtml(task.CreatorName)} created the task <br/> " +
								  $"ID: {task.TaskId} <br/> " +
								  $"Title: {EncodeHtml(task.Title)} <br/> " +
								  $"Status: {EncodeHtml(task.Status)} <br/> " +
								  $"Category: {EncodeHtml(task.Category)} <br/> " +
								  $"Leader: {EncodeHtml(task.LeaderName)} <br/> " +
								  $"Delegator: {EncodeHtml(GetValue(task.DelegatorName))} <br/> " +
								  $"Due Date: {EncodeHtml(task.DueDate)} <br/> " +
								  $"Priority: {EncodeHtml(task.Priority)} <br/> " +
								  $"Task Creator: {EncodeHtml(task.CreatorName)} <br/> " +
								  $"Description: {EncodeHtml(task.Description)} <br/>";
			string assignment = "";
			if (model.Assignments.Count > 0)
			{
				// Modules are numbered from their list position plus one, so two assignments
				// produce "Module 1 Reviewer" and "Module 2 Reviewer" blocks.
				foreach (var (value, i) in model.Assignments.Select((value, i) => (value, i)))
				{
					assignment +=
						$"Module {i+1} Reviewer: {EncodeHtml(value.Reviewer)} <br/> " +
						$"Due Date: {EncodeHtml(value.DueDate)} <br/> " +
						$"Priority: {EncodeHtml(value.Priority)} <br/> " +
						$"Status: {EncodeHtml(value.Status)} <br/> " +
						$"Comment: {EncodeHtml(value.Description)} <br/>";
				}

			}

			 result = response + assignment;

			return result;
		}

		/// <summary>
		/// Writes a header line and then one line per changed field, with module changes grouped
		/// under a "Module n" heading. For example, field "title" changing from "" to "Draft" gives
		/// "Title: Modified _ to Draft&lt;br/&gt;". Each module's Changes list must be non-null.
		/// </summary>
		public string GenerateStringHistoryUpdate(TaskSaveModel model)
		{
			var sb = new System.Text.StringBuilder();
			sb.AppendFormat("{0} updated the Task <br/>", EncodeHtml(model.Task.CreatorName));

			if (model.Task.TaskChange != null && model.Task.TaskChange.Count > 0)
			{
				foreach (var change in model.Task.TaskChange)
				{
					sb.AppendFormat("{0}: Modified {1} to {2}<br/>",
						EncodeHtml(ToCapitalize(change.Field)),
						EncodeHtml(string.IsNullOrWhiteSpace(change.OldValue) ? "_" : change.OldValue),
						EncodeHtml(string.IsNullOrWhiteSpace(change.NewValue) ? "_" : change.NewValue));
				}
			}

			if (model.Task.ModuleChange != null && model.Task.ModuleChange.Count > 0)
			{
				foreach (var module in model.Task.ModuleChange)
				{
					sb.AppendFormat("Module {0}<br/>", EncodeHtml(module.ModuleNumber));
					foreach (var change in module.Changes)
					{
						sb.AppendFormat("{0}: Modified {1} to {2}<br/>",
							EncodeHtml(ToCapitalize(change.Field)),
							EncodeHtml(string.IsNullOrWhiteSpace(change.OldValue) ? "_" : change.OldValue),
							EncodeHtml(string.IsNullOrWhiteSpace(change.NewValue) ? "_" : change.NewValue));
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Null, empty or whitespace-only values become "_". Anything else keeps its ToString()
		/// text.
		/// </summary>
		private string GetValue(object value)
		{
			return string.IsNullOrWhiteSpace(value?.ToString()) ? "_" : value.ToString();
		}

		/// <summary>
		/// ToString() runs before encoding, so enums and dates appear in their default text form. A
		/// null value ends up as empty text in the interpolated or formatted output.
		/// </summary>
		private static string EncodeHtml(object value)
		{
			return WebUtility.HtmlEncode(value?.ToString());
		}

		/// <summary>
		/// Uppercases only the first character, using the current culture, so "dueDate" becomes
		/// "DueDate". Null or empty input is returned as is.
		/// </summary>
		public string ToCapitalize(string input)
		{
			if (string.IsNullOrEmpty(input))
				return input;
			return char.ToUpper(input[0]) + input.Substring(1);
		}

		/// <summary>
		/// Inserts exactly one task-level history row, with assignmentid always DBNull. The action
		/// is "Task created" or "Task updated" depending on isNewTask. The date falls back to the
		/// local DateTime.Now when ModifiedDate is null, and a blank CreatorName is stored as
		/// DBNull.
		/// </summary>
		public void SaveHistoryTask(TaskSaveModel model, long taskId, bool isNewTask, string description)
		{
			var subject = model.Task.Title ?? string.Empty;
			var updatedDate = model.Task.ModifiedDate ?? DateTime.Now;
			var updatedBy = string.IsNullOrWhiteSpace(model.Task.CreatorName) ? (object)DBNull.Value : model.Task.CreatorName;

			if (isNewTask)
			{
				// description must be non-null here, or Replace throws. For example, "Task
				// {taskId} opened" with taskId 42 becomes "Task 42 opened".
				description = description.Replace("{taskId}", taskId.ToString());

				string query2 = @"INSERT INTO vwr_taskhistory
					(subject, description, taskid,
					 taskaction, updatedby, updateddate, assignmentid)
					VALUES (?,?,?,?,?,?,?)";
				// The list order must match the seven positional ? placeholders in the column list
				// above.
				var parameters2 = new List<DbParameter>
		{
			new DbParameter { Name = "subject", Value = subject },
			new DbParameter { Name = "description", Value = description },
			new DbParameter { Name = "taskid", Value = taskId },
			new DbParameter { Name = "taskaction", Value = "Task created" },
			new DbParameter { Name = "updatedby", Value = updatedBy },
			new DbParameter { Name = "updateddate", Value = updatedDate },
			new DbParameter { Name = "assignmentid", Value = DBNull.Value }
		};
				_dbAccess.ExecuteNonQuery(query2, parameters2);
			}
			else
			{
				string query3 = @"INSERT INTO vwr_taskhistory
					(subject, description, taskid,
					 taskaction, updatedby, updateddate, assignmentid)
					VALUES (?,?,?,?,?,?,?)";
				// Same column order as the creation insert. Only the taskaction value differs.
				var parameters3 = new List<DbParameter>
			{
				new DbParameter { Name = "subject", Value = subject },
				new DbParameter { Name = "description", Value = description },
				new DbParameter { Name = "taskid", Value = taskId },
				new DbParameter { Name = "taskaction", Value = "Task updated" },
				new DbParameter { Name = "updatedby", Value = updatedBy },
				new DbParameter { Name = "updateddate", Value = updatedDate },
				new DbParameter { Name = "assignmentid", Value = DBNull.Value }
			};
				_dbAccess.ExecuteNonQuery(query3, parameters3);
			}
		}

		/// <summary>
		/// Runs the same query as GetTaskHistoryById, but without the _dbAccess check. It calls
		/// History.Add directly, so TaskHistoriesModel must start with a non-null History list
		/// whenever rows come back.
		/// </summary>
		public TaskHistoriesModel GetHistoryByTaskId(long taskId)
		{
			var response = new TaskHistoriesModel();

			var query = "SELECT * FROM vwr_taskhistory WHERE taskid = ? ORDER BY updateddate DESC";
			var cmd = _dbAccess.GetCommandInstance(query);
			cmd.AddParameter("taskid", taskId);

			var dt = _dbAccess.ExecuteQuery(cmd);
			if (dt != null)
			{
				foreach (System.Data.DataRow row in dt.Rows)
				{
					response.History.Add(MapHistory(row));
				}
			}

			return response;
		}

		/// <summary>
		/// Joins vwr_task on the assingmentid column to fetch the linked task's title. Because this
		/// is an inner join, related rows whose assingmentid matches no task are left out. Results
		/// are ordered by relatedtaskid. A DBNull createddate or modifieddate maps to null.
		/// </summary>
		private List<RelatedTaskModel> GetRelatedTasks(long taskId)
		{
			var lstRelatedTask = new List<RelatedTaskModel>();

			string queryRelated = @"SELECT rt.taskid, rt.relatedtaskid,rt.assingmentid,
							rt.updatedby,rt.createddate,rt.modifieddate,
							t2.title AS relatedtasktitle
							FROM vwr_relatedtask rt
							JOIN vwr_task t2 ON t2.taskid = rt.assingmentid
							WHERE rt.taskid  = ?
							ORDER BY rt.relatedtaskid ";

			var cmdRelated = _dbAccess.GetCommandInstance(queryRelated);
			cmdRelated.AddParameter("taskid", taskId);

			var dtRelated = _dbAccess.ExecuteQuery(cmdRelated);

			if (dtRelated != null)
			{
				foreach (System.Data.DataRow row in dtRelated.Rows)
				{
					lstRelatedTask.Add(new RelatedTaskModel
					{
						RelatedTaskId = Util.Db2Long(row["relatedtaskid"]),
						TaskId = Util.Db2Long(row["taskid"]),
						AssignmentId = Util.Db2Long(row["assingmentid"]),
						Title = Util.Db2String(row["relatedtasktitle"]),
						UpdatedBy = row["updatedby"]?.ToString(),
						CreatedDate = row["createddate"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row["createddate"]),
						ModifiedDate = row["modifieddate"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row["modifieddate"])
					});
				}
			}
			return lstRelatedTask;
		}
	}
}
