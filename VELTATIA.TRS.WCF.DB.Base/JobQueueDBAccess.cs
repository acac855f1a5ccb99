/*
 * Reads and writes velvovo_jobqueue and reads the velvovo_jobqueuetiming view through the DBAccess
 * query helpers. Every statement is a text command with positional "?" markers, and its values are
 * bound in list order. The typed CRUD methods share Columns, ColumnTypes and Values, which must
 * keep the same 18-position order. Insert and update go through QueryTyped so that a null field
 * still carries its column type. The widget queries count back from Since(day), and the list
 * queries build their IN lists with Markers; the generic overrides answer the named calls Dequeue,
 * GetJobs, DirtyJobs and GetSuccessCompiledSubmissions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Job.Interface.Enums;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Data access for velvovo_jobqueue: the jobs, the agents' claims on them, and the run times
    /// the dashboard widgets show (view velvovo_jobqueuetiming). "days" is the number of days back
    /// from now whose finished jobs count.
    /// </summary>
    public class JobQueueDBAccess : DBAccess
    {
        /// <summary>
        /// Column order here is the order of ColumnTypes and of Values(). Update also splits this
        /// string on ", " to build its SET list, so the separator must stay exactly ", ".
        /// </summary>
        private const string Columns = "jobtype, jobstatus, username, itemkey, subitemkey, priority, options, servername, creationdate, startdate, enddate, parameter, error, warning, productkey, itemname, subitemname, information";

        /// <summary>
        /// The types of Columns, so that an empty value goes in as a NULL of the column's type.
        /// </summary>
        private static readonly OleDbType[] ColumnTypes =
        {
            OleDbType.BigInt, OleDbType.BigInt, OleDbType.VarWChar, OleDbType.BigInt, OleDbType.BigInt, OleDbType.BigInt, OleDbType.VarWChar, OleDbType.VarWChar,
            OleDbType.Date, OleDbType.Date, OleDbType.Date, OleDbType.VarWChar, OleDbType.Integer, OleDbType.Integer, OleDbType.Integer, OleDbType.VarWChar,
            OleDbType.VarWChar, OleDbType.BigInt
        };

        /// <summary>
        /// These are the job types the automation widget keeps. Their values are bound after the
        /// date in GetAutomationJobWidget, one marker each.
        /// </summary>
        private static readonly long[] AutomationJobTypes =
        {
            (long)JobQueueType.AUTOMATION, (long)JobQueueType.AUTOMATION_EXPORT_CONFIG, (long)JobQueueType.Automation365, (long)JobQueueType.PDMXAutomation
        };

        public override string Name => "JOBQUEUE";

        public long? AddNew(VelvovoJobqueue param)
        {
            // RETURNING yields one row whose only field is the new jobkey. With 18 columns,
            // Markers writes 18 "?" markers.
            DataTable table = QueryTyped("AddNew", "INSERT INTO velvovo_jobqueue (" + Columns + ") VALUES (" + Markers(ColumnTypes.Length) + ") RETURNING jobkey", Values(param));
            return Convert.ToInt64(table.Rows[0][0]);
        }

        public long? Update(VelvovoJobqueue param)
        {
            // Turns "jobtype, jobstatus, ..." into "jobtype = ?, jobstatus = ?, ...", which is 18
            // assignments.
            string set = string.Join(", ", Columns.Split(", ").Select(c => c + " = ?"));
            // The jobkey is appended as the 19th value, and QueryTyped binds it as BigInt because
            // index 18 lies past ColumnTypes. The result is 1 when the row exists and 0 when no
            // job has that key.
            return QueryTyped("Update", "UPDATE velvovo_jobqueue SET " + set + " WHERE jobkey = ? RETURNING jobkey", Values(param).Append(param.JobKey).ToArray()).Rows.Count;
        }

        public long? Delete(long param)
        {
            // Removes the row outright and returns the number of rows removed, 1 or 0.
            return QueryTable("Delete", "DELETE FROM velvovo_jobqueue WHERE jobkey = ? RETURNING jobkey", "velvovo_jobqueue", param).Rows.Count;
        }

        public VelvovoJobqueue Find(long param)
        {
            DataTable table = QueryTable("Find", "SELECT * FROM velvovo_jobqueue WHERE jobkey = ?", "velvovo_jobqueue", param);
            // Returns null when no job has the key.
            return table.Rows.Cast<DataRow>().Select(r => r.ConvertToModel<VelvovoJobqueue>()).FirstOrDefault();
        }

        public DataSet RetrieveAll()
        {
            return ToDataSet(QueryTable("RetrieveAll", "SELECT * FROM velvovo_jobqueue ORDER BY jobkey", "velvovo_jobqueue"));
        }

        /// <summary>
        /// The jobs created on the given day or later.
        /// </summary>
        public DataTable GetJobsbyCreationDate(DateTime creationdate)
        {
            // .Date drops the time, so a call at 15:30 matches every job from midnight of that day
            // on.
            return QueryTable("GetJobsbyCreationDate", "SELECT * FROM velvovo_jobqueue WHERE creationdate >= ? ORDER BY jobkey", "velvovo_jobqueue", creationdate.Date);
        }

        public DataSet GetJobsbyTypeandName(long jobType, string itemName)
        {
            return ToDataSet(QueryTable("GetJobsbyTypeandName", "SELECT * FROM velvovo_jobqueue WHERE jobtype = ? AND itemname = ? ORDER BY jobkey", "velvovo_jobqueue", jobType, itemName));
        }

        public DataSet GetJobsByTypeAndStatus(IList types, IList statuses)
        {
            return GetJobs("GetJobsByTypeAndStatus", types.Cast<object>(), statuses.Cast<object>());
        }

        /// <summary>
        /// The job's state as the publication explorer reads it.
        /// </summary>
        public DataSet GetPublicationInQueueInfo(long jobKey)
        {
            return ToDataSet(QueryTable("GetPublicationInQueueInfo", "SELECT jobkey AS job_key, jobstatus AS job_status, startdate AS start_date, enddate AS end_date, itemkey AS publication_key, subitemkey AS volume_key FROM velvovo_jobqueue WHERE jobkey = ?", "velvovo_jobqueue", jobKey));
        }

        /// <summary>
        /// One row per finished job of the last days, but none of the job types given.
        /// </summary>
        public DataTable GetTimeProcessJobQueueWidgetByJobType(int day, List<int> invalidJobTypes)
        {
            // A null list counts as empty. Each int is boxed as a long so the values bind like the
            // other job type numbers.
            var excluded = (invalidJobTypes ?? new List<int>()).Select(t => (object)(long)t).ToList();
            // With no excluded types the NOT IN clause is left out, since "NOT IN ()" is not valid
            // SQL. For example, excluded [4, 9] adds " AND jobtype NOT IN (?, ?)" and binds the
            // date, 4 and 9 in that order.
            string sql = "SELECT applicationkey, jobtype, totalsecond, productname FROM velvovo_jobqueuetiming WHERE enddate >= ?"
                + (excluded.Count > 0 ? " AND jobtype NOT IN (" + Markers(excluded.Count) + ")" : string.Empty);
            return QueryTable("GetTimeProcessJobQueueWidgetByJobType", sql, "velvovo_jobqueue", new object[] { Since(day) }.Concat(excluded).ToArray());
        }

        public DataTable GetTimeProcessJobQueueWidgetByRegion(int day)
        {
            // Rows with an empty region are left out. Rows with a NULL region also fail the "<>"
            // test.
            return QueryTable("GetTimeProcessJobQueueWidgetByRegion", "SELECT applicationkey, jobtype, region, productname, totalsecond FROM velvovo_jobqueuetiming WHERE enddate >= ? AND region <> ''", "velvovo_jobqueue", Since(day));
        }

        public DataTable GetDossiersProcessedByRegion(int day)
        {
            return QueryTable("GetDossiersProcessedByRegion", "SELECT DISTINCT applicationkey, region, productname FROM velvovo_jobqueuetiming WHERE enddate >= ? AND region <> ''", "velvovo_jobqueue", Since(day));
        }

        /// <summary>
        /// The finished eCTD jobs of the last days with the application type (the regional
        /// metadata named application-type) of their submission.
        /// </summary>
        public DataTable GetTopApplicationTypesThatTakeLongTime(int day)
        {
            string sql = "SELECT t.applicationkey, t.jobtype, t.totalsecond, t.productname, t.region, t.regionversion, m.metadataname, m.metadatavalue"
                + " FROM velvovo_jobqueuetiming t JOIN ectd_nodegroup g ON g.submissionkey = t.submissionkey AND g.isdeleted = 0"
                + " JOIN ectd_metadata m ON m.nodegroupkey = g.nodegroupkey"
                + " WHERE t.enddate >= ? AND t.region <> '' AND lower(m.metadataname) LIKE ?";
            // After lower(), the pattern matches any metadata name ending in application-type. A
            // job joins to every such entry of its submission's live node groups, so one job can
            // return several rows.
            return QueryTable("GetTopApplicationTypesThatTakeLongTime", sql, "velvovo_jobqueue", Since(day), "%application-type");
        }

        public DataTable GetAutomationJobWidget(int day)
        {
            // The application join drops jobs with no matching application row. The submission
            // join is a left join, so a job without a submission still appears, with a NULL
            // sequencenumber.
            string sql = "SELECT t.applicationkey, a.applicationname, CAST(s.sequencenumber AS varchar) AS sequencenumber, t.region, t.submissionkey, t.jobstatus, t.totalsecond"
                + " FROM velvovo_jobqueuetiming t JOIN ectd_application a ON a.applicationkey = t.applicationkey"
                + " LEFT JOIN ectd_submission s ON s.submissionkey = t.submissionkey"
                + " WHERE t.enddate >= ? AND t.jobtype IN (" + Markers(AutomationJobTypes.Length) + ")";
            return QueryTable("GetAutomationJobWidget", sql, "velvovo_jobqueue", new object[] { Since(day) }.Concat(AutomationJobTypes.Cast<object>()).ToArray());
        }

        /// <summary>
        /// The user's jobs, newest first, but none of the job types given.
        /// </summary>
        public DataTable GetMyJobQueueWidget(string userName, List<int> invalidJobTypes)
        {
            var excluded = (invalidJobTypes ?? new List<int>()).Select(t => (object)(long)t).ToList();
            string sql = "SELECT * FROM velvovo_jobqueue WHERE username = ?"
                + (excluded.Count > 0 ? " AND jobtype NOT IN (" + Markers(excluded.Count) + ")" : string.Empty)
                + " ORDER BY jobkey DESC";
            return QueryTable("GetMyJobQueueWidget", sql, "velvovo_jobqueue", new object[] { userName }.Concat(excluded).ToArray());
        }

        /// <summary>
        /// Dequeue: the server claims a queued job (JobKey, ServerName). Only one server can: the
        /// row changes only while the job still waits and no server holds it; 1 when claimed.
        /// </summary>
        public override long UpdateObject(IDictionary<string, object> param)
        {
            // The WHERE makes the claim conditional: the row changes only while the job is Wait or
            // Sendnow and servername is NULL or empty. When another server has claimed it first,
            // nothing matches and 0 comes back.
            string sql = "UPDATE velvovo_jobqueue SET jobstatus = ?, servername = ?, startdate = LOCALTIMESTAMP"
                + " WHERE jobkey = ? AND jobstatus IN (?, ?) AND COALESCE(servername, '') = '' RETURNING jobkey";
            // Values follow marker order: new status, server, key, then the two waiting statuses.
            // Both dictionary entries must be present or the lookup throws.
            return QueryTable("Dequeue", sql, "velvovo_jobqueue", (long)JobQueueStatus.InProgress, Convert.ToString(param["ServerName"]),
                Convert.ToInt64(param["JobKey"]), (long)JobQueueStatus.Wait, (long)JobQueueStatus.Sendnow).Rows.Count;
        }

        /// <summary>
        /// GetJobs: the jobs of the given types and statuses.
        /// </summary>
        public override DataSet Query2DataSet(object param0, object param1)
        {
            // Both parameters must be enumerable, and an empty one drops its filter.
            return GetJobs("GetJobs", ((IEnumerable)param0).Cast<object>(), ((IEnumerable)param1).Cast<object>());
        }

        /// <summary>
        /// DirtyJobs: the jobs of the given types left in the given status by a server.
        /// </summary>
        public override DataSet Query3DataSet(object param0, object param1, object param2)
        {
            // An empty type list leaves out the IN clause, which returns the jobs of any type.
            var types = ((IEnumerable)param0).Cast<object>().Select(t => (object)Convert.ToInt64(t)).ToList();
            string sql = "SELECT * FROM velvovo_jobqueue WHERE jobstatus = ? AND servername = ?"
                + (types.Count > 0 ? " AND jobtype IN (" + Markers(types.Count) + ")" : string.Empty)
                + " ORDER BY jobkey";
            // Binds the status (param1) and server (param2) first, then the types, in the order
            // the markers appear.
            return ToDataSet(QueryTable("DirtyJobs", sql, "velvovo_jobqueue", new object[] { Convert.ToInt64(param1), Convert.ToString(param2) }.Concat(types).ToArray()));
        }

        /// <summary>
        /// GetSuccessCompiledSubmissions: the application's compile jobs that succeeded.
        /// </summary>
        public override DataTable Query1DataTable(object param0)
        {
            // param0 is matched against itemname.
            return QueryTable("GetSuccessCompiledSubmissions", "SELECT * FROM velvovo_jobqueue WHERE itemname = ? AND jobtype = ? AND jobstatus = ? ORDER BY jobkey",
                "velvovo_jobqueue", Convert.ToString(param0), (long)JobQueueType.Compile, (long)JobQueueStatus.Succeeded);
        }

        private DataSet GetJobs(string methodName, IEnumerable<object> types, IEnumerable<object> statuses)
        {
            // Each type and status is converted to long, and a value that cannot be converted
            // throws before any query runs.
            var typeList = types.Select(t => (object)Convert.ToInt64(t)).ToList();
            var statusList = statuses.Select(s => (object)Convert.ToInt64(s)).ToList();
            var where = new List<string>();
            if (typeList.Count > 0)
                where.Add("jobtype IN (" + Markers(typeList.Count) + ")");
            if (statusList.Count > 0)
                where.Add("jobstatus IN (" + Markers(statusList.Count) + ")");
            // For example, types [3, 5] and statuses [1] give "WHERE jobtype IN (?, ?) AND
            // jobstatus IN (?)" bound to 3, 5, 1, while both empty gives every job. The highest
            // priority comes first, jobs without one come last, and ties are ordered by jobkey.
            string sql = "SELECT * FROM velvovo_jobqueue" + (where.Count > 0 ? " WHERE " + string.Join(" AND ", where) : string.Empty) + " ORDER BY priority DESC NULLS LAST, jobkey";
            return ToDataSet(QueryTable(methodName, sql, "velvovo_jobqueue", typeList.Concat(statusList).ToArray()));
        }

        private static object[] Values(VelvovoJobqueue p)
        {
            // Same order as Columns and ColumnTypes. Moving one entry binds values to the wrong
            // columns.
            return new object[] { p.JobType, p.JobStatus, p.UserName, p.ItemKey, p.SubItemKey, p.Priority, p.Options, p.ServerName, p.CreationDate, p.StartDate, p.EndDate,
                p.Parameter, p.Error, p.Warning, p.ProductKey, p.ItemName, p.SubItemName, p.Information };
        }

        /// <summary>
        /// Runs a text command whose "?" markers take the row's values typed as ColumnTypes, then
        /// any further values as numbers.
        /// </summary>
        private DataTable QueryTyped(string methodName, string sql, object[] values)
        {
            return TrsGenericConnectCommand1Param<DataTable, object[]>(methodName, CommandType.Text, sql, (cmd, param) =>
            {
                for (int i = 0; i < param.Length; i++)
                {
                    // A null goes in as DBNull with the type from ColumnTypes, and positions past
                    // 18 are typed BigInt. OleDb binds by position, so the "p"+i names only label
                    // the parameters.
                    cmd.Parameters.Add("p" + i, i < ColumnTypes.Length ? ColumnTypes[i] : OleDbType.BigInt).Value = param[i] ?? DBNull.Value;
                }
                return QueryTableDelegate(cmd, "velvovo_jobqueue");
            }, values);
        }

        private static string Markers(int count)
        {
            // Markers(3) gives "?, ?, ?" and Markers(0) gives an empty string, which is why
            // callers check the count first.
            return string.Join(", ", Enumerable.Repeat("?", count));
        }

        private static DateTime Since(int days)
        {
            // Uses local time, not midnight: Since(7) at 10:00 gives 10:00 seven days earlier.
            return DateTime.Now.AddDays(-days);
        }

        private static DataSet ToDataSet(DataTable table)
        {
            DataSet ds = new DataSet();
            // Builds a single-table set for the callers that take a DataSet.
            ds.Tables.Add(table);
            return ds;
        }
    }
}
