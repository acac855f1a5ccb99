/*
 * Reads task lists, per-dossier metadata lookups and dossier records from the viewer database,
 * turning each result row into entity objects or grouped dictionaries; it also has one update and
 * a viewer URL builder. Most query methods choose a command from the connection's Provider string:
 * on "Postgre" they select from a database function with a positional ? placeholder, otherwise
 * they call a stored procedure with the same name stem. Query methods wrap the shared _dbAccess
 * field in a using block, log exceptions through _log and return what was built so far. Numeric id
 * and priority columns read as -1 or lower become null on the entities.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Administration.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.Viewer.Entity;
using log4net;
using System.IO;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement;
using VELTATIA.TRS.Viewer.NonEctd.Entity;
using Newtonsoft.Json;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    public partial class DossierDBAccess : GeneralDBAccess, IDossierDBAccess
    {
        /// <summary>
        /// Returns one SubmissionListTaskItem per task row of the dossier. A null _dbAccess or a
        /// failed query yields an empty list, and the failure is only logged, so callers cannot
        /// tell an error from a dossier with no tasks.
        /// </summary>
        public List<SubmissionListTaskItem> GetSubmissionListTasksByDossierKey(long dossierKey)
        {
            List<SubmissionListTaskItem> submissionTasks = new List<SubmissionListTaskItem>();

            try
            {
                if (_dbAccess != null)
                {
                    using (_dbAccess)
                    {
                        IVwrDbCommand vwrDbCmd = null;
                        // The provider string selects the command form. The dossier key is added
                        // after the branch, so both the function call and the stored procedure
                        // receive it as their single parameter.
                        if (_dbAccess.GetConnectionInstance().Provider == "Postgre")
                        {
                            string sql = "select * from fnvwrgettasksubmissionbydossier(?);";
                            vwrDbCmd = _dbAccess.GetCommandInstance(sql);
                        }
                        else
                        { 
                            vwrDbCmd = _dbAccess.GetCommandInstance("spVwrGetTaskSubmissionByDossier");
                            vwrDbCmd.CommandType = CommandType.StoredProcedure;
                        }
                        vwrDbCmd.AddParameter("dossierkey", dossierKey);
                        DataTable dTable = _dbAccess.ExecuteQuery(vwrDbCmd);

                        if (dTable != null && dTable.Rows.Count > 0)
                        {
                            foreach (DataRow dRow in dTable.Rows)
                            {
                                // Casting the raw integer to the enum succeeds even when no member
                                // has that value, so WorkflowStatus can hold an undefined number.
                                var @workflowStatus = (WorkflowStatusEnum)Util.Db2Int(dRow["workflowstatus"]);
                                // Each nullable id and Priority reads its column twice. A value of
                                // -1 or lower becomes null, while 0 and positive values are kept;
                                // for example, leader = -1 gives Leader = null and leader = 7
                                // gives 7. DossierType uses dossiertype_sb unless it is null or
                                // empty, and otherwise falls back to dossiertype_ad. IsDelete is
                                // true only for the value 1.
                                submissionTasks.Add(new SubmissionListTaskItem()
                                {
                                    TaskId = Util.Db2Long(dRow["taskid"]),
                                    DossierKey = Util.Db2Long(dRow["dossierkey"]),
                                    SubmissionNumber = Util.Db2String(dRow["submissionnumber"]),
                                    Title = Util.Db2String(dRow["title"]),
                                    Description = Util.Db2String(dRow["description"]),
                                    DueDate = Util.DbDateToNullableDate(dRow["duedate"]),
                                    CreatedDate = Util.Db2Date(dRow["createddate"]),
                                    Creator = Util.Db2Long(dRow["creator"]) <= -1 ? (long?)null : Util.Db2Long(dRow["creator"]),
                                    CreatorName = Util.Db2String(dRow["creatorname"]),
                                    Leader = Util.Db2Long(dRow["leader"]) <= -1 ? (long?)null : Util.Db2Long(dRow["leader"]),
                                    LeaderName = Util.Db2String(dRow["leadername"]),
                                    Delegator = Util.Db2Long(dRow["delegator"]) <= -1 ? (long?)null : Util.Db2Long(dRow["delegator"]),
                                    Priority = Util.Db2Int(dRow["priority"]) <= -1 ? (int?)null : Util.Db2Int(dRow["priority"]),
                                    Status = Util.Db2String(dRow["status"]),
                                    ValidationStatus = Util.Db2String(dRow["validationstatus"]),
                                    ValidationKey = Util.Db2Long(dRow["validationkey"]) <= -1 ? (long?)null : Util.Db2Long(dRow["validationkey"]),
                                    RfiLinkId = Util.Db2Long(dRow["rfilinkid"]) <= -1 ? (long?)null : Util.Db2Long(dRow["rfilinkid"]),
                                    Escalator = Util.Db2Long(dRow["escalator"]) <= -1 ? (long?)null : Util.Db2Long(dRow["escalator"]),
                                    AutoAssign = Util.Db2Bool(dRow["autoassign"]),
                                    ModifiedDate = Util.Db2Date(dRow["modifiedDate"]),
                                    ModuleReviewersRaw = Util.Db2String(dRow["modulereviewers"]),
                                    ModuleReviewerIdsRaw = Util.Db2String(dRow["modulereviewerids"]),
                                    IsDelete = Util.Db2Int(dRow["isdelete"]) == 1,
                                    DossierType = !string.IsNullOrEmpty(Util.Db2String(dRow["dossiertype_sb"])) ? Util.Db2String(dRow["dossiertype_sb"]) : Util.Db2String(dRow["dossiertype_ad"]),
                                    WorkflowStatus = @workflowStatus,
                                    WorkflowStatusKey = Util.Db2Long(dRow["workflowstatuskey"]) <= -1 ? (long?)null : Util.Db2Long(dRow["workflowstatuskey"]),
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only ex.Message is logged. If the failure happens partway through the rows, the
                // items added before it are still returned.
                _log.ErrorFormat("Failed to get submission list tasks by dossier key {0}. {1}", dossierKey, ex.Message);
            }

            return submissionTasks;
        }

        /// <summary>
        /// Lists open tasks where the user is leader, delegator or escalator, or has an assignment
        /// row in vwr_taskassignment. A null _dbAccess or a userId of 0 or lower returns an empty
        /// list without querying.
        /// </summary>
        public List<MyActiveTaskItem> GetMyActiveTasksByUser(long userId)
        {
            List<MyActiveTaskItem> myActiveTasks = new List<MyActiveTaskItem>();

            if (_dbAccess == null || userId <= 0)
            {
                return myActiveTasks;
            }

            try
            {
                using (_dbAccess)
                {
                        IVwrDbCommand vwrDbCmd = null;
                        // A NULL status counts as open; both '[Closed]' and 'Closed' are excluded.
                        // The LEFT JOINs keep tasks whose dossier or repository row is missing and
                        // leave those columns null. Rows sort by due date ascending, with the
                        // newest task id first among equal dates. Where null due dates fall
                        // depends on the database.
                        string sql = @"SELECT
							t.taskid AS TaskId,
							t.dossierkey AS DossierKey,
							t.submissionNumber AS SubmissionNumber,
							t.status AS Status,
							t.duedate AS DueDate,
							t.leader AS LeaderId,
							t.delegator AS DelegatorId,
							t.escalator AS EscalatorId,
							d.DossierName AS DossierName,
							d.DossierType AS DossierType,
							r.ArchiveType AS ArchiveType,
							r.ArchivePath AS ArchivePath,
							CASE WHEN EXISTS (
								SELECT 1 FROM vwr_taskassignment a
								WHERE a.taskid = t.taskid
								AND a.assignto = ?
							) THEN 1 ELSE 0 END AS IsModuleReviewer
						FROM vwr_task t
						LEFT JOIN VWR_ArchiveDossier d
							ON d.DossierKey = t.dossierkey
						LEFT JOIN VWR_ArchiveRepository r
							ON r.RepositoryKey = d.RepositoryKey
						WHERE (t.status IS NULL OR t.status NOT IN ('[Closed]', 'Closed'))
						AND (
							t.leader = ?
							OR t.delegator = ?
							OR t.escalator = ?
							OR EXISTS (
								SELECT 1 FROM vwr_taskassignment a2
								WHERE a2.taskid = t.taskid
								AND a2.assignto = ?
							)
						)
						ORDER BY t.duedate ASC, t.taskid DESC";

                    // The five ? placeholders are positional, so the five identical parameters
                    // fill them in text order: the IsModuleReviewer subquery, then leader,
                    // delegator, escalator and the assignment filter. Adding or moving a ? in the
                    // SQL requires a matching change here.
                    vwrDbCmd = _dbAccess.GetCommandInstance(sql);
                    vwrDbCmd.AddParameter("userId1", userId);
                    vwrDbCmd.AddParameter("userId2", userId);
                    vwrDbCmd.AddParameter("userId3", userId);
                    vwrDbCmd.AddParameter("userId4", userId);
                    vwrDbCmd.AddParameter("userId5", userId);
                    DataTable dTable = _dbAccess.ExecuteQuery(vwrDbCmd);

                        if (dTable != null && dTable.Rows.Count > 0)
                        {
                            foreach (DataRow dRow in dTable.Rows)
                            {
                            // IsModuleReviewer is true only when the first EXISTS found an
                            // assignment row for this user. A user who is only the leader of a
                            // task gets false.
                            myActiveTasks.Add(new MyActiveTaskItem()
                            {
                                TaskId = Util.Db2Long(dRow["TaskId"]),
                                DossierKey = Util.Db2Long(dRow["DossierKey"]),
                                SubmissionNumber = Util.Db2String(dRow["SubmissionNumber"]),
                                Status = Util.Db2String(dRow["Status"]),
                                DueDate = Util.DbDateToNullableDate(dRow["DueDate"]),
                                LeaderId = Util.Db2Long(dRow["LeaderId"]) <= -1 ? (long?)null : Util.Db2Long(dRow["LeaderId"]),
                                DelegatorId = Util.Db2Long(dRow["DelegatorId"]) <= -1 ? (long?)null : Util.Db2Long(dRow["DelegatorId"]),
                                EscalatorId = Util.Db2Long(dRow["EscalatorId"]) <= -1 ? (long?)null : Util.Db2Long(dRow["EscalatorId"]),
                                DossierName = Util.Db2String(dRow["DossierName"]),
                                DossierType = Util.Db2String(dRow["DossierType"]),
                                ArchiveType = Util.Db2String(dRow["ArchiveType"]),
                                ArchivePath = Util.Db2String(dRow["ArchivePath"]),
                                IsModuleReviewer = Util.Db2Int(dRow["IsModuleReviewer"]) == 1
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed. Callers receive the list as far as it was
                // filled.
                _log.ErrorFormat("Failed to get my active tasks by user {0}. {1}", userId, ex.Message);
            }

            return myActiveTasks;
        }

        /// <summary>
        /// Builds the detail view for one task. An unknown task id, a null _dbAccess or a failure
        /// all yield a new SubmissionTaskDetailItem with default field values, not null.
        /// </summary>
        public SubmissionTaskDetailItem GetSubmissionTaskDetailByTaskId(long taskId)
        {
            SubmissionTaskDetailItem submissionTaskDetail = new SubmissionTaskDetailItem();

            try
            {
                if (_dbAccess != null)
                {
                    using (_dbAccess)
                    {
                        // UpdatedBy comes from the task's latest vwr_taskhistory row by
                        // updateddate. If the task has no history, it falls back to the leader's
                        // username. Both CASE branches are cast to VARCHAR(4000) so the column has
                        // a single type. If two history rows share the maximum updateddate, the
                        // join produces more than one row.
                        IVwrDbCommand vwrDbCmd = _dbAccess.GetCommandInstance(
                            @"SELECT
								t.taskid,
								t.submissionnumber,
								t.createddate,
								t.modifieddate,
								t.title,
								d.dossiername,
								uc.username AS taskcreator,
								CASE
									WHEN uh.updatedby IS NOT NULL THEN CAST(uh.updatedby AS VARCHAR(4000))
									ELSE CAST(ul.username AS VARCHAR(4000))
								END AS updatedby
							FROM vwr_task t
							LEFT JOIN vwr_archivedossier d
											ON d.dossierkey = t.dossierkey
							LEFT JOIN velvovo_usergroup uc
										ON uc.userkey = t.creator
							LEFT JOIN velvovo_usergroup ul
										ON ul.userkey = t.leader
							LEFT JOIN (
										SELECT h.taskid, h.updatedby, h.updateddate
										FROM vwr_taskhistory h
										INNER JOIN (
											SELECT taskid, MAX(updateddate) AS maxupdateddate
											FROM vwr_taskhistory
											GROUP BY taskid
										) mh
											ON mh.taskid = h.taskid
										   AND mh.maxupdateddate = h.updateddate
							) uh
							ON uh.taskid = t.taskid
							WHERE t.taskid = ?");

                        vwrDbCmd.AddParameter("taskid", taskId);
                        DataTable dTable = _dbAccess.ExecuteQuery(vwrDbCmd);

                        if (dTable == null || dTable.Rows.Count == 0)
                        {
                            return submissionTaskDetail;
                        }

                        // Only the first returned row is read.
                        DataRow dRow = dTable.Rows[0];
                        submissionTaskDetail.DossierName = Util.Db2String(dRow["dossiername"]);
                        submissionTaskDetail.SubmissionNumber = Util.Db2String(dRow["submissionnumber"]);
                        submissionTaskDetail.TaskCreator = Util.Db2String(dRow["taskcreator"]);
                        submissionTaskDetail.UpdatedBy = Util.Db2String(dRow["updatedby"]);
                        submissionTaskDetail.CreatedDate = Util.Db2Date(dRow["createddate"]);
                        // LastUpdated falls back to CreatedDate when modifieddate is null, so a
                        // task that was never modified shows its creation date.
                        submissionTaskDetail.LastUpdated = Util.DbDateToNullableDate(dRow["modifieddate"]) ?? submissionTaskDetail.CreatedDate;

                        // Both lookups run inside the using block after the main fields are set.
                        // An exception from either is caught below, and the fields already
                        // assigned stay in place.
                        submissionTaskDetail.RelatedTasks = GetRelatedTasks(taskId);
                        submissionTaskDetail.RFILinks = GetLinkRFI(taskId);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Failed to get task detail by task id {0}. {1}", taskId, ex.Message);
            }

            return submissionTaskDetail;
        }

        /// <summary>
        /// Groups metadata values by sequence number for a dossier. Each key keeps its values in
        /// row order, and duplicate values are kept.
        /// </summary>
        public Dictionary<string, List<string>> GetSequenceMetadataAttribute(long dossierKey)
        {
            Dictionary<string, List<string>> sequenceAttrs = new Dictionary<string, List<string>>();
            try
            {
                if (_dbAccess != null)
                {
                    using (_dbAccess)
                    {
                        IVwrDbCommand vwrDbCmd = null;
                        if (_dbAccess.GetConnectionInstance().Provider == "Postgre")
                        {
                            string sql = "select * from fnVwrGetSequenceMetadataByDossier(?);";
                            vwrDbCmd = _dbAccess.GetCommandInstance(sql);
                        }
                        else
                        {
                            vwrDbCmd = _dbAccess.GetCommandInstance("spVwrGetSequenceMetadataByDossier");
                            vwrDbCmd.CommandType = CommandType.StoredProcedure;
                        }
                        vwrDbCmd.AddParameter("DossierKey", dossierKey);
                        DataTable dTable = _dbAccess.ExecuteQuery(vwrDbCmd);

                        if (dTable != null && dTable.Rows.Count > 0)
                        {
                            foreach (DataRow dRow in dTable.Rows)
                            {
                                // Columns are read with ToString rather than the Util converters
                                // used elsewhere in this class.
                                var sequenceNumber = dRow["SequenceNumber"].ToString();
                                var value = dRow["Value"].ToString();
                                var region = dRow["Region"].ToString();
                                var dossierType = dRow["DossierType"].ToString();

                                // The first row of a sequence number creates its list and later
                                // rows append to it. For example, rows (0001,A), (0001,B) and
                                // (0002,C) give {0001:[A,B], 0002:[C]}.
                                if (!sequenceAttrs.ContainsKey(sequenceNumber))
                                {
                                    sequenceAttrs[sequenceNumber] = new List<string>();
                                }

                                sequenceAttrs[sequenceNumber].Add(value);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Failed to get sequence metadata by dossier key. {0}", ex.Message);
            }

            return sequenceAttrs;
        }

        /// <summary>
        /// Get all regulatory activities of dossier
        /// </summary>
        /// <param name="dossierKey"></param>
        /// <returns></returns>
        public Dictionary<long, List<string>> GetRegulatoryActivitiesByDossier(long dossierKey)
        {
            // Same grouping pattern as GetSequenceMetadataAttribute, but keyed by the numeric
            // SubmissionKey, with each value being a regulatory activity string.
            Dictionary<long, List<string>> dicActivities = new Dictionary<long, List<string>>();

            try
            {
                if (_dbAccess != null)
                {
                    using (_dbAccess)
                    {
                        IVwrDbCommand vwrDbCmd = null;
                        if (_dbAccess.GetConnectionInstance().Provider == "Postgre")
                        {
                            string sql = "select * from fnVwrGetRegulatoryActivitiesDossier(?);";
                            vwrDbCmd = _dbAccess.GetCommandInstance(sql);
                        }
                        else
                        {
                            vwrDbCmd = _dbAccess.GetCommandInstance("spVwrGetRegulatoryActivitiesDossier");
                            vwrDbCmd.CommandType = CommandType.StoredProcedure;
                        }
                        vwrDbCmd.AddParameter("DossierKey", dossierKey);
                        DataTable dTable = _dbAccess.ExecuteQuery(vwrDbCmd);

                        if (dTable != null && dTable.Rows.Count > 0)
                        {
                            foreach (DataRow dRow in dTable.Rows)
                            {
                                // long.Parse throws on an empty or non-numeric SubmissionKey. The
                                // catch below then logs the error and returns only the groups
                                // gathered before that row.
                                var submissionKey = long.Parse(dRow["SubmissionKey"].ToString());
                                var regulatoryActivity = dRow["Value"].ToString();

                                if (!dicActivities.ContainsKey(submissionKey))
                                {
                                    dicActivities[submissionKey] = new List<string>();
                                }

                                dicActivities[submissionKey].Add(regulatoryActivity);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Failed to get sequence metadata by dossier key. {0}", ex.Message);
            }
            return dicActivities;
        }

        /// <summary>
        /// Joins an archive root and a relative path, removing one leading separator from
        /// relativePath when both sides use the same separator at the join. For example, C:\arc\
        /// plus \d\f.pdf gives C:\arc\d\f.pdf. Without the trim, Path.Combine would return the
        /// rooted relativePath alone. A null or empty archivePath returns an empty string.
        /// </summary>
        private string PathCombine(string archivePath, string relativePath)
        {
            if (string.IsNullOrEmpty(archivePath))
                return string.Empty;

            if ((archivePath.EndsWith("\\") && relativePath.StartsWith("\\")) || (archivePath.EndsWith("/") && relativePath.StartsWith("/")))
                relativePath = relativePath.Remove(0, 1);

            return Path.Combine(archivePath, relativePath);
        }


        /// <summary>
        /// Update HasCorrespondence And LastCachingDate For Dossier
        /// </summary>
        /// <param name="dossierKey"></param>
        /// <param name="hasCorrespondence"></param>
        /// <param name="lastCachingDate"></param>
        public int UpdateHasCorrespondenceAndLastCachingDateForDossier(long dossierKey, bool hasCorrespondence, DateTime lastCachingDate)
        {
            // Returns -1 without touching the database when _dbAccess is null; otherwise it
            // returns whatever ExecuteNonQuery reports.
            if (_dbAccess == null)
                return -1;

            // Table and column names are formatted into the text. The three values go through ?
            // placeholders in SET-then-WHERE order, which is the order pars is filled below.
            string updateSql = string.Format("UPDATE {0} SET {1}= ?, {2} = ? WHERE DossierKey = ?",
                "VWR_ArchiveDossier", "IsContainsCorrespondence", "LastCachingDate");

            List<DbParameter> pars = new List<DbParameter>();
            // The flag is written as 1 or 0, not as a boolean. The date goes through
            // Util.DotnetNullableDateToSqlDate before binding.
            pars.Add(new DbParameter { Name = "IsContainsCorrespondence", Value = hasCorrespondence ? 1 : 0 });
            pars.Add(new DbParameter { Name = "LastCachingDate", Value = Util.DotnetNullableDateToSqlDate(lastCachingDate) });
            pars.Add(new DbParameter { Name = "DossierKey", Value = dossierKey });

            return _dbAccess.ExecuteNonQuery(updateSql, pars);
        }

        /// <summary>
        /// Unlike the other readers, this one logs and then rethrows, so callers get the exception
        /// instead of an empty list. It queries _dbAccess directly, without a using block.
        /// </summary>
        public List<string> GetMetadataAttributeNames()
        {
            try
            {
                List<string> attributeNames = new List<string>();

                string sql = $"SELECT * FROM VWR_Indx_AttributeName";
                System.Data.DataTable dt = _dbAccess.ExecuteQuery(sql);
                if (dt != null)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        attributeNames.Add(Convert.ToString(row["AttrName"]));
                    }
                }

                return attributeNames;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to GetMetadataAttributeNames", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Counts VELVOVO_DBVERSION rows whose description contains R/D TRS. Returns true for a
        /// count of one or more and false for zero or lower.
        /// </summary>
        public bool IsTRSProduction()
        {
            string checkResultVer = "Select COUNT(*) from VELVOVO_DBVERSION where description LIKE('%R/D TRS%')";

            var result = _dbAccess.ExecuteScalar(checkResultVer);
            if (result <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a relative viewer link whose Info query value is the output of Util.Encrypt on
        /// JSON holding the dossier key and name. InProgress archives always go to viewer/outline
        /// with DossierType set to ectdExpress. Other dossiers go to non-ectd-outline only when
        /// DossierType is exactly Non-eCTD, and to outline otherwise. Both forms append export=1.
        /// </summary>
        public string GetDossierURL(Entity.DossierView.Dossier dossier)
        {
            var url = "";
            if (dossier.ArchiveType == "InProgress")
            {
                var info = new
                {
                    DossierKey = dossier.DossierKey,
                    DossierName = dossier.Name,
                    DossierType = "ectdExpress"
                };
                var json = JsonConvert.SerializeObject(info);
                var param = Util.Encrypt(json);
                url = "viewer/outline?Info=" + param + "&export=1";
            }
            else
            {
                var info = new
                {
                    DossierKey = dossier.DossierKey,
                    DossierName = dossier.Name,
                };
                var json = JsonConvert.SerializeObject(info);
                var param = Util.Encrypt(json);
                url = "viewer/" + (dossier.DossierType != "Non-eCTD" ? "outline" : "non-ectd-outline") + "?Info=" + param + "&export=1";
            }

            return url;
        }

        /// <summary>
        /// Loads dossiers for the given keys along with their workflow status. Returns null when
        /// _dbAccess is null or no row matches; otherwise it returns one Dossier per returned row.
        /// </summary>
        public List<Entity.DossierView.Dossier> GetDossierListByIDs(long[] ids, string hostName)
        {
            if (_dbAccess == null)
                return null;
            List<Entity.DossierView.Dossier> dossiers = new List<Entity.DossierView.Dossier>();
            var keys = string.Join(",", ids);
            // The ids are joined into the IN list, so {5,9} gives in (5,9). The left join picks
            // the status row with Type 0 and null ReviewSequence and SectionPath and exposes its
            // Status as WorkflowStatus. Dossiers without such a row still appear, with a null
            // status.
            string sqlCmd = string.Format("Select x.*,z.Status as {9} from {0} x left join {3} z on x.DossierKey= z.{4} and z.{5} = {6} and z.{7} is null and z.{8} is null where x.{1} in ({2})",
                                "VWR_ArchiveDossier", "DossierKey", keys, "VWR_INDX_WORKFLOW_STATUS", "DossierKey", "Type", 0, "ReviewSequence", "SectionPath", "WorkflowStatus");
            IVwrDbCommand vwrDbCmd = _dbAccess.GetCommandInstance(sqlCmd);

            DataTable dTable = _dbAccess.ExecuteQuery(vwrDbCmd);
            if (dTable.Rows.Count <= 0)
                return null;
            for (int i = 0; i < dTable.Rows.Count; i++)
            {
                // For each row, the repository and connection are looked up by the row's keys and
                // passed with hostName to DbToDossierWithUrl, which builds the entity. This means
                // two extra lookups per dossier.
                ArchiveRepository archiveRepository = RepositorySettingsDBAccess.GetArchiveRepository(Util.Db2Int(dTable.Rows[i]["RepositoryKey"]));
                EctdConnection ectdConnection = ConnectionManagerDBAccess.GetEctdConnection(Util.Db2Int(dTable.Rows[i]["ECTDConnectionKey"]));
                Entity.DossierView.Dossier dossier = DbToDossierWithUrl(dTable.Rows[i], archiveRepository, ectdConnection, hostName);
                dossiers.Add(dossier);
            }

            return dossiers;
        }
    }
}
