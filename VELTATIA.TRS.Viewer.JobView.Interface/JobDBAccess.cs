/*
 * Stores and reads caching jobs through SQL with positional placeholders, so every parameter list
 * must follow its statement's placeholder order. All reads share one SELECT that joins the
 * repository and counts each job's logs, and Read turns the rows into CachingJob objects. Filtered
 * methods build the WHERE text and its parameter list together through CachingJobQuery, then reuse
 * both for a count or for a second statement. Deletes always remove log rows before the job rows
 * they refer to.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.JobView.DataAccess.Interface;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using DbParameter = VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter;

namespace VELTATIA.TRS.Viewer.JobView.DataAccess
{
    /// <summary>
    /// Caching jobs in VWR_CachingJob; deleting a job deletes its logs in VWR_CachingLog. The
    /// repository name, path and type come from VWR_ArchiveRepository, and NumberLogRecords counts
    /// the job's logs.
    /// </summary>
    public class JobDBAccess : GeneralDBAccess, IJobDBAccess
    {
        /// <summary>
        /// The LEFT JOIN keeps a job whose RepositoryKey matches no repository, with the three
        /// repository columns null, and the correlated count gives 0 for a job without logs.
        /// Callers append their WHERE after this text, so filters must use the aliases j and r.
        /// </summary>
        private const string SELECT = "SELECT j.*, r.ArchiveName AS RepositoryName, r.ArchivePath AS RepositoryPath, r.ArchiveType AS RepositoryType, " +
                                      "(SELECT COUNT(*) FROM VWR_CachingLog l WHERE l.CachingJobId = j.Id) AS NumberLogRecords " +
                                      "FROM VWR_CachingJob j LEFT JOIN VWR_ArchiveRepository r ON r.RepositoryKey = j.RepositoryKey";

        public JobDBAccess()
        {
        }

        public JobDBAccess(bool usingTransaction)
            : base(usingTransaction)
        {
        }

        public long Add(CachingJob job)
        {
            // RETURNING Id makes the insert hand back the generated key as a one-row result, which
            // is why it runs through ExecuteQuery. A null StartDateTime is stored as the current
            // local time.
            const string sql = "INSERT INTO VWR_CachingJob (JobId, StartDateTime, EndDateTime, StatusFlag, JobType, UpdatingBy, FolderName, DossierType, Region, " +
                               "RepositoryKey, IsArchivedRepository, IsManual) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?) RETURNING Id";
            // The twelve values follow the column order above; the SQL text carries no names, only
            // positions.
            var table = _dbAccess.ExecuteQuery(sql, new List<DbParameter>
            {
                P("JobId", job.JobId), P("StartDateTime", Util.DotnetDateToSqlDate(job.StartDateTime ?? DateTime.Now)), P("EndDateTime", Util.DotnetDateToSqlDate(job.EndDateTime)),
                P("StatusFlag", (int)job.StatusFlag), P("JobType", (int)job.JobType), P("UpdatingBy", job.UpdatingBy), P("FolderName", job.FolderName),
                P("DossierType", (int)job.DossierType), P("Region", job.Region), P("RepositoryKey", job.RepositoryKey),
                P("IsArchivedRepository", job.IsArchivedRepository), P("IsManual", job.isManual)
            });
            // An empty result gives 0. Otherwise the key is written back into job, so the caller's
            // object and the return value agree.
            job.Id = table.Rows.Count == 0 ? 0 : Util.Db2Long(table.Rows[0][0]);
            return job.Id;
        }

        public int Update(long jobId, DateTime endTime, JobStatus status)
        {
            // Returns the number of rows changed, which is 0 when no job has that Id.
            return _dbAccess.ExecuteNonQuery("UPDATE VWR_CachingJob SET EndDateTime = ?, StatusFlag = ? WHERE Id = ?",
                new List<DbParameter> { P("EndDateTime", endTime), P("StatusFlag", (int)status), P("Id", jobId) });
        }

        public CachingJob GetById(long id)
        {
            // Null when no job has that Id.
            return Read(SELECT + " WHERE j.Id = ?", new List<DbParameter> { P("Id", id) }).FirstOrDefault();
        }

        /// <summary>The jobs this machine started that are still marked as running.</summary>
        public List<CachingJob> GetUnFinishedJobs(string machineName, JobType jobType)
        {
            // The parameter names Processing and Running are only labels: the two status values
            // fill the IN list in order, and a job with any other status is left out.
            return Read(SELECT + " WHERE j.UpdatingBy = ? AND j.JobType = ? AND j.StatusFlag IN (?, ?)",
                new List<DbParameter> { P("UpdatingBy", machineName), P("JobType", (int)jobType), P("Processing", (int)JobStatus.Processing), P("Running", (int)JobStatus.Running) });
        }

        public JobViewReport GetCachingJobRecordByPaging(CachingJobReportPagingCondition condition)
        {
            var parameters = new List<DbParameter>();
            // Where adds its values to parameters as it writes the clause, prefixing columns with
            // j. to match the SELECT. The COUNT query uses the same alias, so one clause fits both
            // statements.
            var where = CachingJobQuery.Where(condition, parameters, "j.");
            // The count gets a copy of the list and the page query the original. OrderAndPage
            // takes no list, so both statements bind the same values. TotalRecord counts every
            // matching job, while JobViewList holds only one page.
            var total = _dbAccess.ExecuteScalar("SELECT COUNT(*) FROM VWR_CachingJob j" + where, parameters.ToList());
            var jobs = Read(SELECT + where + CachingJobQuery.OrderAndPage(condition.SortColumn, condition.SortType, condition.PageIndex, condition.PageSize, "j."), parameters);
            return new JobViewReport { JobViewList = jobs, TotalRecord = total };
        }

        public List<CachingJob> GetCachingJobRecordExport(CachingJobReportPagingCondition condition)
        {
            var parameters = new List<DbParameter>();
            var where = CachingJobQuery.Where(condition, parameters, "j.");
            // Same filter, order and paging call as the report, without the count, so the
            // condition's page index and size are passed here as well.
            return Read(SELECT + where + CachingJobQuery.OrderAndPage(condition.SortColumn, condition.SortType, condition.PageIndex, condition.PageSize, "j."), parameters);
        }

        public int DeleteCachingJobRecord(CachingJobReportPagingCondition condition)
        {
            var parameters = new List<DbParameter>();
            // No prefix, because neither the DELETE nor its subquery aliases the table.
            var where = CachingJobQuery.Where(condition, parameters);
            // Logs go first because their subquery finds the jobs through the same filter. If the
            // jobs were deleted first, it would match nothing and their logs would remain. Only
            // the job delete's row count is returned.
            _dbAccess.ExecuteNonQuery("DELETE FROM VWR_CachingLog WHERE CachingJobId IN (SELECT Id FROM VWR_CachingJob" + where + ")", parameters.ToList());
            return _dbAccess.ExecuteNonQuery("DELETE FROM VWR_CachingJob" + where, parameters);
        }

        public void DeleteCachingJobAndCachingLogRecord(long[] jobIds)
        {
            // A null or empty array returns without touching the database, since an empty IN ()
            // list is not valid SQL.
            if (jobIds == null || jobIds.Length == 0)
            {
                return;
            }
            // One placeholder per id: for { 5, 8, 13 } marks is "?, ?, ?", and each statement
            // binds the three ids in array order.
            var marks = string.Join(", ", jobIds.Select(id => "?"));
            // Logs are deleted before jobs, so no log row is left behind referring to a deleted
            // job id.
            _dbAccess.ExecuteNonQuery($"DELETE FROM VWR_CachingLog WHERE CachingJobId IN ({marks})", jobIds.Select(id => P("CachingJobId", id)).ToList());
            _dbAccess.ExecuteNonQuery($"DELETE FROM VWR_CachingJob WHERE Id IN ({marks})", jobIds.Select(id => P("Id", id)).ToList());
        }

        private List<CachingJob> Read(string sql, List<DbParameter> parameters)
        {
            // Columns are read by name, so the SELECT's aliases RepositoryName, RepositoryPath,
            // RepositoryType and NumberLogRecords must keep these spellings. The IsManual column
            // fills the lower-case isManual property.
            return _dbAccess.ExecuteQuery(sql, parameters).Rows.Cast<DataRow>().Select(row => new CachingJob
            {
                Id = Util.Db2Long(row["Id"]),
                JobId = Util.Db2Long(row["JobId"]),
                StartDateTime = Util.DbDateToNullableDate(row["StartDateTime"]),
                EndDateTime = Util.DbDateToNullableDate(row["EndDateTime"]),
                StatusFlag = (JobStatus)Util.Db2Int(row["StatusFlag"]),
                JobType = (JobType)Util.Db2Int(row["JobType"]),
                UpdatingBy = Util.Db2String(row["UpdatingBy"]),
                FolderName = Util.Db2String(row["FolderName"]),
                DossierType = (ApplicationType)Util.Db2Int(row["DossierType"]),
                Region = Util.Db2String(row["Region"]),
                RepositoryKey = Util.Db2Int(row["RepositoryKey"]),
                IsArchivedRepository = Util.Db2Bool(row["IsArchivedRepository"]),
                isManual = Util.Db2Bool(row["IsManual"]),
                RepositoryName = Util.Db2String(row["RepositoryName"]),
                RepositoryPath = Util.Db2String(row["RepositoryPath"]),
                RepositoryType = Util.Db2String(row["RepositoryType"]),
                NumberLogRecords = Util.Db2Int(row["NumberLogRecords"])
            }).ToList();
        }

        private static DbParameter P(string name, object value)
        {
            return new DbParameter { Name = name, Value = value };
        }
    }
}
