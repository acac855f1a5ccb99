/*
 * Loads process log rows from the injected repository and wraps each row's data model in a new
 * IProcessLog made by the injected factory. Queries by job, by job and error type, or by leaf
 * return DataSets, and ToLogs turns their first table into logs. Queries by app id return plain
 * data models instead. ID reads and writes LogKey on DataModel, so InsertDb stores the key AddNew
 * returns. Format and Arguments read that same model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// One line of velvovo_processlog as the job and validation reports read it: a string resource
    /// key (Format) with its parameters (Arguments), or a plain text in Param0.
    /// </summary>
    public class ProcessLog : IdObject, IProcessLog
    {
        /// <summary>
        /// The factory is called again for every query or insert; no repository instance is kept on
        /// the object.
        /// </summary>
        [Dependency]
        public Func<IDBProcessLogRepository> GetDBProcessLogRepository { get; set; }

        [Dependency]
        public Func<IProcessLog> CreateProcessLog { get; set; }

        public VelvovoProcesslog DataModel { get; set; } = new VelvovoProcesslog();

        public override long ID
        {
            get { return DataModel.LogKey; }
            set { DataModel.LogKey = value; }
        }

        /// <summary>
        /// A null column gives 0 through GetValueOrDefault, and 0 is then cast to the enum.
        /// </summary>
        public AgentProcessType ProcessType => (AgentProcessType)DataModel.ProcessType.GetValueOrDefault();

        public ErrorType ErrorType => (ErrorType)DataModel.ErrorType.GetValueOrDefault();

        public string Format => string.IsNullOrEmpty(DataModel.StringResourceId) ? DataModel.Param0 : DataModel.StringResourceId;

        /// <summary>
        /// Param0 to Param5 up to the first missing one; a plain text line has none.
        /// </summary>
        public IEnumerable<string> Arguments
        {
            get
            {
                if (string.IsNullOrEmpty(DataModel.StringResourceId))
                    return Enumerable.Empty<string>();
                // TakeWhile stops at the first null, not at an empty string. For example, Param0
                // "a", Param1 null and Param2 "c" give only "a".
                return new[] { DataModel.Param0, DataModel.Param1, DataModel.Param2, DataModel.Param3, DataModel.Param4, DataModel.Param5 }
                    .TakeWhile(p => p != null).ToArray();
            }
        }

        private IEnumerable<IProcessLog> ToLogs(DataSet ds)
        {
            List<IProcessLog> logs = new List<IProcessLog>();
            // A null DataSet or one with no tables yields an empty list. Only the first table is
            // read.
            if ((ds?.Tables.Count ?? 0) == 0)
                return logs;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // Each row gets its own factory-made instance, so the returned logs do not share
                // this object's DataModel.
                IProcessLog log = CreateProcessLog();
                log.DataModel = Data2Object(row);
                logs.Add(log);
            }
            return logs;
        }

        public IEnumerable<IProcessLog> GetProcessLogList(long jobId)
        {
            return ToLogs(GetDBProcessLogRepository().GetProcessLogByJob(jobId));
        }

        public IEnumerable<IProcessLog> GetProcessLogList(long jobId, int errorType)
        {
            return ToLogs(GetDBProcessLogRepository().GetProcessLogByJobAndErrorType(jobId, errorType));
        }

        public IList<VelvovoProcesslog> GetAllProcessLogByAppID(string appID, string stringSubID)
        {
            // If the repository returns null, the ?. passes a null table, which the overload turns
            // into an empty list.
            return GetAllProcessLogByAppID(appID, stringSubID, GetDBProcessLogRepository().GetListProcessByAppID(appID, stringSubID)?.Tables[0]);
        }

        /// <summary>
        /// The log rows of the given table as data models; the ids only name what the rows are of.
        /// </summary>
        public IList<VelvovoProcesslog> GetAllProcessLogByAppID(string appID, string stringSubID, DataTable dtProcessList)
        {
            return dtProcessList == null ? new List<VelvovoProcesslog>() : dtProcessList.Rows.Cast<DataRow>().Select(Data2Object).ToList();
        }

        public bool UpdateProcessForImport(long jobID, long appID, long seqID)
        {
            return GetDBProcessLogRepository().UpdateProcessLog(jobID, appID, seqID);
        }

        public IEnumerable<IProcessLog> GetProcessLogForErrorLeaf(long appID, long subID, string leafID)
        {
            return ToLogs(GetDBProcessLogRepository().GetProcessLogByLeafID(appID, subID, leafID));
        }

        public void InsertDb()
        {
            // If AddNew returns no key, GetValueOrDefault stores 0 as the ID.
            ID = GetDBProcessLogRepository().AddNew(DataModel).GetValueOrDefault();
        }

        /// <summary>
        /// Log lines are only added, so update and delete do nothing.
        /// </summary>
        public void UpdateDb()
        {
        }

        public void DeleteDb()
        {
        }

        public VelvovoProcesslog Data2Object(DataRow row)
        {
            return row.ConvertToModel<VelvovoProcesslog>();
        }
    }
}
