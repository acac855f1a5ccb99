/*
 * Reads and writes the links attached to a task: RFI links in vwr_rfilink and related tasks in
 * vwr_relatedtask, plus a lookup of task ids and titles in vwr_task by dossier key and submission
 * number. Every call goes through the shared _dbAccess, binding values to positional "?"
 * placeholders or stored procedure parameters and mapping DataTable rows into models. Deletes
 * report whether any row was removed. Inserts pick the SQL form from the connection's Provider
 * string: a function called through a select for "Postgre", or a stored procedure returning the
 * new id through an output parameter otherwise. A static, case-insensitive cache dictionary is
 * declared at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Entity.Job;

using Newtonsoft.Json;
using System.Collections.Concurrent;
using VELTATIA.TRS.Viewer.NonEctd.Entity;
using Entity = VELTATIA.TRS.Viewer.Entity;
using Entity_NonEctd = VELTATIA.TRS.Viewer.NonEctd.Entity;
using System.Linq;
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement;
using VELTATIA.TRS.Viewer.Dossier;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    public partial class DossierDBAccess : GeneralDBAccess, IDossierDBAccess, VELTATIA.TRS.Viewer.DataAccess.Interface.IDbTransaction
    {
        /// <summary>
        /// Builds one TaskRfiLinkModel per row for the given task and returns an empty list when
        /// the query yields null or no rows. The date columns map DBNull to null, but rfilinkid and
        /// taskid go through Convert.ToInt64, so those columns must hold values. The text columns
        /// use ?.ToString(), so a DBNull value becomes an empty string rather than null.
        /// </summary>
        private List<TaskRfiLinkModel> GetLinkRFI(long taskId)
        {
            List<TaskRfiLinkModel> taskRfiLinks = new List<TaskRfiLinkModel>();

            // The single placeholder is bound by the one AddParameter call that follows, so the
            // task id is never spliced into the SQL text.
            string sqlCommandText = "SELECT * FROM vwr_rfilink WHERE taskid = ?";
            IVwrDbCommand cmd = _dbAccess.GetCommandInstance(sqlCommandText);
            cmd.AddParameter("taskid", taskId);

            DataTable dtResult = _dbAccess.ExecuteQuery(cmd);
            if (dtResult != null)
            {
                foreach (DataRow dr in dtResult.Rows)
                {
                    taskRfiLinks.Add(new TaskRfiLinkModel()
                    {
                        CreatedDate = dr["createddate"] != DBNull.Value ? Convert.ToDateTime(dr["createddate"]) : (DateTime?)null,
                        ModifiedDate = dr["modifieddate"] != DBNull.Value ? Convert.ToDateTime(dr["modifieddate"]) : (DateTime?)null,
                        RfiLinkId = Convert.ToInt64(dr["rfilinkid"]),
                        RfiName = dr["rfiname"]?.ToString(),
                        RfiUrl = dr["rfiurl"]?.ToString(),
                        TaskId = Convert.ToInt64(dr["taskid"]),
                        UpdatedBy = dr["updatedby"]?.ToString()
                    });
                }
            }

            return taskRfiLinks;
        }

        /// <summary>
        /// Returns true only when the delete affected at least one row. An unknown id gives false,
        /// and so does any exception, because the catch block leaves isSuccess at its initial
        /// false.
        /// </summary>
        public bool RemoveRfiLink(long RfiLinkId)
        {
            bool isSuccess = false;
            try
            {
                // Only the fixed table and column names are formatted into the text. The id itself
                // is passed as a parameter.
                string sqlCommandText = String.Format("delete from {0} where {1} = ?", "vwr_rfilink", "rfilinkid");
                IVwrDbCommand sqlCmd = _dbAccess.GetCommandInstance(sqlCommandText);
                sqlCmd.AddParameter("rfilinkid", RfiLinkId);
                isSuccess = _dbAccess.ExecuteNonQuery(sqlCmd) > 0 ? true : false;
            }
            catch (Exception)
            {

            }

            return isSuccess;
        }

        /// <summary>
        /// Returns the id of the saved RFI link, or 0 when _dbAccess is null or no id comes back
        /// from the database.
        /// </summary>
        public long AddRfiLink(TaskRfiLinkModel taskRfiLink)
        {
            long returnId = 0;

            if (_dbAccess != null)
            {
                IVwrDbCommand cmd = null;
                // The provider is matched against the exact string "Postgre". Any other value
                // takes the stored procedure branch.
                if (_dbAccess.GetConnectionInstance().Provider == "Postgre")
                {
                    // The seven placeholders are filled in the order of the seven AddParameter
                    // calls below, so adding or reordering parameters must keep both in step.
                    var sqlQuery = @"select * from fnvwr_saverfilink(?,?,?,?,?,?,?);";
                    cmd = _dbAccess.GetCommandInstance(sqlQuery);
                }
                else
                {
                    cmd = _dbAccess.GetCommandInstance("spVwr_SaveRfiLink");
                    cmd.CommandType = CommandType.StoredProcedure;
                }

                // The same parameter list serves both branches. Only the way the new id is
                // returned differs afterwards.
                cmd.AddParameter("rfilinkid", taskRfiLink.RfiLinkId);
                cmd.AddParameter("taskid", taskRfiLink.TaskId);
                cmd.AddParameter("rfiname", taskRfiLink.RfiName);
                cmd.AddParameter("rfiurl", taskRfiLink.RfiUrl);
                cmd.AddParameter("updatedby", taskRfiLink.UpdatedBy);
                // Both timestamps are set to the local time of this call rather than taken from
                // the model.
                cmd.AddParameter("createddate", DateTime.Now);
                cmd.AddParameter("modifieddate", DateTime.Now);

                if (_dbAccess.GetConnectionInstance().Provider == "Postgre")
                {
                    // On the function path, the value in the first column of the first returned
                    // row is taken as the new id. A null or DBNull value leaves the result at 0.
                    DataTable dtResult = _dbAccess.ExecuteQuery(cmd);
                    if (dtResult != null && dtResult.Rows.Count > 0)
                    {
                        var rfiLinkID = dtResult.Rows[0][0];
                        if (rfiLinkID != DBNull.Value && rfiLinkID != null)
                        {
                            returnId = Convert.ToInt64(rfiLinkID);
                        }
                    }
                }
                else
                {
                    // The output parameter is added after all inputs, and its value is read only
                    // after ExecuteNonQuery has run the procedure.
                    cmd.AddOutParameter("v_rfilinkid", 0L);

                    _dbAccess.ExecuteNonQuery(cmd);

                    var rfiLinkid = cmd.GetOuputParamValue();
                    if (rfiLinkid != null && rfiLinkid != DBNull.Value)
                    {
                        returnId = Convert.ToInt64(rfiLinkid);
                    }
                }
            }

            return returnId;
        }

        /// <summary>
        /// Add Related Task
        /// </summary>
        /// <param name="relatedTask"></param>
        /// <returns></returns>
        public long AddRelatedTask(RelatedTaskModel relatedTask)
        {
            // Follows the same two-branch pattern as AddRfiLink and returns the saved related task
            // id, or 0 when nothing comes back.
            long returnId = 0;

            if (_dbAccess != null)
            {
                IVwrDbCommand cmd = null;
                if (_dbAccess.GetConnectionInstance().Provider == "Postgre")
                {
                    // Six placeholders, matching in order the six AddParameter calls below.
                    var sqlQuery = @"select * from fnvwr_saverelatedtask(?,?,?,?,?,?);";
                    cmd = _dbAccess.GetCommandInstance(sqlQuery);
                }
                else
                {
                    cmd = _dbAccess.GetCommandInstance("spVwr_SaveRelatedTask");
                    cmd.CommandType = CommandType.StoredProcedure;
                }

                cmd.AddParameter("relatedtaskid", relatedTask.RelatedTaskId);
                cmd.AddParameter("taskid", relatedTask.TaskId);
                cmd.AddParameter("assingmentid", relatedTask.AssignmentId);
                cmd.AddParameter("updatedby", relatedTask.UpdatedBy);
                cmd.AddParameter("createddate", DateTime.Now);
                cmd.AddParameter("modifieddate", DateTime.Now);

                if (_dbAccess.GetConnectionInstance().Provider == "Postgre")
                {
                    DataTable dtResult = _dbAccess.ExecuteQuery(cmd);
                    if (dtResult != null && dtResult.Rows.Count > 0)
                    {
                        var rfiLinkID = dtResult.Rows[0][0];
                        if (rfiLinkID != DBNull.Value && rfiLinkID != null)
                        {
                            returnId = Convert.ToInt64(rfiLinkID);
                        }
                    }
                }
                else
                {
                    // On the stored procedure path the new id comes back through an output
                    // parameter named v_rfilinkid, the same name used in AddRfiLink.
                    cmd.AddOutParameter("v_rfilinkid", 0L);

                    _dbAccess.ExecuteNonQuery(cmd);

                    var rfiLinkid = cmd.GetOuputParamValue();
                    if (rfiLinkid != null && rfiLinkid != DBNull.Value)
                    {
                        returnId = Convert.ToInt64(rfiLinkid);
                    }
                }
            }

            return returnId;
        }

        /// <summary>
        /// Delete Related Task
        /// </summary>
        /// <param name="relatedtaskid"></param>
        /// <returns></returns>
        public bool DeleteRelatedTask(long relatedtaskid)
        {
            // Returns true when at least one vwr_relatedtask row was deleted. Exceptions are
            // swallowed and give false.
            bool isSuccess = false;
            try
            {
                string sqlCommandText = String.Format("delete from {0} where {1} = ?", "vwr_relatedtask", "relatedtaskid");
                IVwrDbCommand sqlCmd = _dbAccess.GetCommandInstance(sqlCommandText);
                sqlCmd.AddParameter("relatedtaskid", relatedtaskid);
                isSuccess = _dbAccess.ExecuteNonQuery(sqlCmd) > 0 ? true : false;
            }
            catch (Exception)
            {

            }

            return isSuccess;
        }

        /// <summary>
        /// Get the list of tasks of one sequence of a dossier
        /// </summary>
        /// <param name="dossierKey"></param>
        /// <param name="sequenceNumber"></param>
        /// <returns></returns>
        public List<TaskListBySequence> GetTaskBySequenceAndDossierKey(long dossierKey, string sequenceNumber)
        {
            // Returns an empty list when nothing matches. Of all the selected columns, only taskid
            // and title are mapped into each entry.
            List<TaskListBySequence> taskListBySequences = new List<TaskListBySequence>();
            string sqlCommandText = string.Format("SELECT * FROM {0} WHERE dossierkey = ? AND submissionnumber = ?", "vwr_task");
            IVwrDbCommand cmd = _dbAccess.GetCommandInstance(sqlCommandText);
            cmd.AddParameter("dossierkey", dossierKey);
            // The sequence number is bound as a string against submissionnumber, so it has to
            // match the stored text exactly, leading zeros included.
            cmd.AddParameter("submissionnumber", sequenceNumber);

            DataTable dtResult = _dbAccess.ExecuteQuery(cmd);
            if (dtResult != null)
            {
                foreach (DataRow dr in dtResult.Rows)
                {
                    taskListBySequences.Add(new TaskListBySequence()
                    {
                        TaskId = Convert.ToInt64(dr["taskid"]),
                        Title = dr["title"]?.ToString()
                    });
                }
            }

            return taskListBySequences;
        }

        /// <summary>
        /// Being static, this dictionary is shared by every DossierDBAccess instance and is safe
        /// for concurrent access. Keys are compared ignoring case, so "Abc" and "ABC" address the
        /// same entry.
        /// </summary>
        private static ConcurrentDictionary<string, List<WorkflowData>> _workflowNodesRowsCache = new ConcurrentDictionary<string, List<WorkflowData>>(StringComparer.OrdinalIgnoreCase);
    }
}
