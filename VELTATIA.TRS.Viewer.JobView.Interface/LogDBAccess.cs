/*
 * Writes and reads the per-step log rows of caching jobs. Every statement binds unnamed parameters
 * by position, so each list follows its SQL's placeholder order. Both report queries build a WHERE
 * clause on the alias l and hand it to Page. Page runs a total count and one sorted page with the
 * same parameters, then maps the rows to CachingLog objects.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.JobView.DataAccess.Interface;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using DbParameter = VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter;

namespace VELTATIA.TRS.Viewer.JobView.DataAccess
{
    /// <summary>The steps of the caching jobs, in VWR_CachingLog.</summary>
    public class LogDBAccess : GeneralDBAccess, ILogDBAccess
    {
        /// <summary>
        /// Page appends the WHERE, order and paging text after this, so every filter must use the
        /// alias l.
        /// </summary>
        private const string SELECT = "SELECT l.* FROM VWR_CachingLog l";

        public LogDBAccess()
        {
        }

        public LogDBAccess(bool usingTransaction)
            : base(usingTransaction)
        {
        }

        public bool Add(CachingLog log)
        {
            // The thirteen values follow the column order, with the status stored as its integer
            // value. The method returns true when a row was inserted.
            const string sql = "INSERT INTO VWR_CachingLog (CachingJobId, StartDateTime, Action, ObjectType, ObjectName, AddtionalInfo, Status, ErrorMessage, " +
                               "StringResourceID, Param0, Param1, Param2, Param3) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
            return _dbAccess.ExecuteNonQuery(sql, new List<DbParameter>
            {
                P(log.CachingJobId), P(Util.DotnetDateToSqlDate(log.StartDateTime)), P(log.Action), P(log.ObjectType), P(log.ObjectName),
                P(log.AddtionalInfo), P((int)log.Status), P(log.ErrorMessage), P(log.StringResourceID), P(log.Param0), P(log.Param1), P(log.Param2), P(log.Param3)
            }) > 0;
        }

        /// <summary>True when no step of the job failed.</summary>
        public bool IsAllLogSuccess(long jobId)
        {
            // Counts the job's rows whose Status equals Failed. A job with no log rows, or an
            // unknown job id, gives 0 and therefore true.
            return _dbAccess.ExecuteScalar("SELECT COUNT(*) FROM VWR_CachingLog WHERE CachingJobId = ? AND Status = ?",
                new List<DbParameter> { P(jobId), P((int)JobStatus.Failed) }) == 0;
        }

        /// <summary>The steps of the jobs the job condition selects.</summary>
        public LogViewReport GetCachingLogRecodByJobCondition(CachingJobReportPagingCondition condition)
        {
            var parameters = new List<DbParameter>();
            // No alias here, because the job filter runs inside an unaliased subquery. Its
            // parameters are the only ones in the list, so they line up with the subquery's
            // placeholders.
            var jobs = "SELECT Id FROM VWR_CachingJob" + CachingJobQuery.Where(condition, parameters);
            return Page(" WHERE l.CachingJobId IN (" + jobs + ")", parameters, condition.SortColumn, condition.SortType, condition.PageIndex, condition.PageSize);
        }

        public LogViewReport GetCachingLogRecordByLogCondition(CachingLogReportPagingCondition condition)
        {
            var where = new StringBuilder(" WHERE l.CachingJobId = ?");
            // The job id placeholder comes first in the text, so its value comes first in the
            // list. FilterQuery.Add gets the builder and the list together, so any clause it
            // writes stays in step with its values.
            var parameters = new List<DbParameter> { P(condition.CachingJobId) };
            // The log grid's column filters; its description is made from resources after the query.
            FilterQuery.Add(where, parameters, condition.FilterObjectList, FilterQuery.Columns("l.", "Action", "ObjectType", "ObjectName", "AddtionalInfo", "ErrorMessage"),
                new Dictionary<string, string>(), FilterQuery.Columns("l.", "StartDateTime"));
            return Page(where.ToString(), parameters, condition.SortColumn, condition.SortType, condition.PageIndex, condition.PageSize);
        }

        private LogViewReport Page(string where, List<DbParameter> parameters, string sortColumn, string sortType, int pageIndex, int pageSize)
        {
            // The count gets a copy of the list and the page query the original. The order and
            // paging text binds no values, so both statements see the same ones. TotalRecord
            // counts all matching logs, while LogViewlList holds one page.
            var total = _dbAccess.ExecuteScalar("SELECT COUNT(*) FROM VWR_CachingLog l" + where, parameters.ToList());
            // Logs sort by their start time; the job columns do not apply to them.
            var order = CachingJobQuery.OrderAndPage("StartDateTime", sortType, pageIndex, pageSize, "l.");
            // StartDateTime is read as a plain date, unlike the job's nullable start and end.
            // Status uses the JobStatus values, the same ones IsAllLogSuccess compares with
            // Failed.
            var logs = _dbAccess.ExecuteQuery(SELECT + where + order, parameters).Rows.Cast<DataRow>().Select(row => new CachingLog
            {
                Id = Util.Db2Long(row["Id"]),
                CachingJobId = Util.Db2Long(row["CachingJobId"]),
                StartDateTime = Util.Db2Date(row["StartDateTime"]),
                Action = Util.Db2String(row["Action"]),
                ObjectType = Util.Db2String(row["ObjectType"]),
                ObjectName = Util.Db2String(row["ObjectName"]),
                AddtionalInfo = Util.Db2String(row["AddtionalInfo"]),
                Status = (JobStatus)Util.Db2Int(row["Status"]),
                ErrorMessage = Util.Db2String(row["ErrorMessage"]),
                StringResourceID = Util.Db2String(row["StringResourceID"]),
                Param0 = Util.Db2String(row["Param0"]),
                Param1 = Util.Db2String(row["Param1"]),
                Param2 = Util.Db2String(row["Param2"]),
                Param3 = Util.Db2String(row["Param3"])
            }).ToList();
            return new LogViewReport { LogViewlList = logs, TotalRecord = total };
        }

        private static DbParameter P(object value)
        {
            return new DbParameter { Value = value };
        }
    }
}
