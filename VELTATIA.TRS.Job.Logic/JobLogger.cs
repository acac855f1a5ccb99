using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Job.Interface;
using Unity;

namespace VELTATIA.TRS.Job.Logic
{
    /// <summary>
    /// Logger of a running job: every entry goes to log4net as with any logger and is also kept,
    /// and Save writes the kept entries to the job's task log, in order, then forgets them.
    /// </summary>
    public class JobLogger : TrsLogger
    {
        private readonly IJob _job;
        private readonly List<(int Level, ILogEntry Entry, Exception Exception)> _entries = new List<(int, ILogEntry, Exception)>();

        [Dependency]
        public Func<IJob, ITaskLog> CreateTaskLog { get; set; }

        public JobLogger(JobQueue job)
        {
            _job = job;
        }

        protected override void Log(int level, ILogEntry logEntry, Exception exception)
        {
            lock (_entries)
            {
                _entries.Add((level, logEntry, exception));
            }
        }

        public override void Clear()
        {
            lock (_entries)
            {
                _entries.Clear();
            }
        }

        /// <summary>
        /// An entry with a resource name is written as that key with its argument values joined by
        /// ", "; one without is written as its text. The remark is the exception's message.
        /// </summary>
        public override void Save()
        {
            List<(int Level, ILogEntry Entry, Exception Exception)> entries;
            lock (_entries)
            {
                entries = _entries.ToList();
                _entries.Clear();
            }

            foreach (var (level, entry, exception) in entries)
            {
                var taskLog = CreateTaskLog(_job);
                var remark = exception?.Message;
                if (string.IsNullOrEmpty(entry.ResourceName))
                {
                    taskLog.WriteTaskLog(ToErrorType(level), entry.ResourceValue, remark);
                }
                else
                {
                    var arguments = entry.Arguments == null ? string.Empty : string.Join(", ", entry.Arguments.Select(a => a.Value));
                    taskLog.WriteTaskLogUsingResource(ToErrorType(level), entry.ResourceName, arguments, remark);
                }
            }
        }

        /// <summary>
        /// Fatal and error lines are errors, warnings warnings; info, debug and success lines are
        /// information.
        /// </summary>
        private ErrorType ToErrorType(int level)
        {
            if (level == LogLevel.Fatal || level == LogLevel.Error)
            {
                return ErrorType.Error;
            }
            return level == LogLevel.Warn ? ErrorType.Warning : ErrorType.Information;
        }
    }
}
