using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// One line of a job's task log (the process log table). A line holds either plain text
    /// (Param0, with the remark in Param1) or a string resource key with its parameter (Param0)
    /// and remark (Param1); Format and Arguments give it to the log formatter either way.
    /// </summary>
    [Serializable]
    public class TaskLog : IdObject, ITaskLog
    {
        private IJob _jobQueue;

        public VelvovoProcesslog DataModel { get; set; } = new VelvovoProcesslog();

        [Dependency]
        public Func<IDBProcessLogRepository> GetDBProcessLogRepository { get; set; }

        [Dependency]
        public Func<IJob, ITaskLog> CreateTaskLog { get; set; }

        [InjectionConstructor]
        public TaskLog()
        {
        }

        public TaskLog(IJob jobQueue)
        {
            _jobQueue = jobQueue;
        }

        public override long ID
        {
            get { return DataModel.LogKey; }
            set { DataModel.LogKey = value; }
        }

        public IJob JobQueue => _jobQueue;

        public ErrorType Type
        {
            get { return (ErrorType)DataModel.ErrorType.GetValueOrDefault(); }
            set { DataModel.ErrorType = (long)value; }
        }

        /// <summary>
        /// The resource key when the line was written from a resource, else the text itself.
        /// </summary>
        public string Format => string.IsNullOrEmpty(DataModel.StringResourceId) ? DataModel.Param0 : DataModel.StringResourceId;

        /// <summary>
        /// The parameters a resource line is formatted with: Param0 to Param5 up to the first
        /// missing one. A plain text line has none.
        /// </summary>
        public IEnumerable<string> Arguments
        {
            get
            {
                if (string.IsNullOrEmpty(DataModel.StringResourceId))
                {
                    return Enumerable.Empty<string>();
                }

                return new[] { DataModel.Param0, DataModel.Param1, DataModel.Param2, DataModel.Param3, DataModel.Param4, DataModel.Param5 }
                    .TakeWhile(p => p != null)
                    .ToArray();
            }
        }

        /// <summary>
        /// The plain text of the line, or its resource key when it was written from a resource.
        /// </summary>
        public string Text => Format;

        public void WriteTaskLog(ErrorType logType, string text, string remark)
        {
            Write(logType, null, text, remark);
        }

        public void WriteTaskLogUsingResource(ErrorType logType, string resourceKey, string param, string remark)
        {
            Write(logType, resourceKey, param, remark);
        }

        /// <summary>
        /// Logs the exception, writes it to the task log as an error line whose remark is the
        /// exception's full text, and returns the line's text ("function: message").
        /// </summary>
        public string HandleMessageException(string functionName, Exception exception)
        {
            var message = string.Format("{0}: {1}", functionName, exception?.Message);
            Log.Error(message, exception);
            WriteTaskLog(ErrorType.Error, message, exception?.ToString());
            return message;
        }

        /// <summary>
        /// The lines of the job's task log, in the order the table gives them.
        /// </summary>
        public CollectionBase GetTaskLogs(IJob jobQueue)
        {
            var taskLogs = new TaskLogCollection();
            using (DataSet ds = GetDBProcessLogRepository().GetProcessLogByJob(jobQueue.ID))
            {
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    var taskLog = (TaskLog)CreateTaskLog(jobQueue);
                    taskLog.DataModel = taskLog.Data2Object(row);
                    taskLogs.Add(taskLog);
                }
            }
            return taskLogs;
        }

        public void InsertDb()
        {
            ID = GetDBProcessLogRepository().AddNew(DataModel).GetValueOrDefault();
        }

        /// <summary>
        /// Task log lines are only added, so update and delete do nothing.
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

        /// <summary>
        /// A new line for the job: its item and sub-item, its process type, now, the error type,
        /// the resource key if any, the text or parameter and the remark.
        /// </summary>
        private void Write(ErrorType logType, string resourceKey, string param, string remark)
        {
            if (_jobQueue == null)
            {
                throw new InvalidOperationException("A task log line needs the job it belongs to.");
            }

            DataModel = new VelvovoProcesslog
            {
                JobKey = _jobQueue.ID,
                ItemKey = _jobQueue.DataModel.ItemKey.GetValueOrDefault(),
                SubItemKey = _jobQueue.DataModel.SubItemKey,
                ProcessType = (int)_jobQueue.DefaultProcessType,
                ProcessDate = DateTime.Now,
                ErrorType = (long)logType,
                StringResourceId = resourceKey,
                Param0 = param,
                Param1 = remark
            };
            InsertDb();
        }

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
