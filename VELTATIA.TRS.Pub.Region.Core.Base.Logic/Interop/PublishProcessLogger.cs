using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Interop
{
    /// <summary>
    /// The logger a post publishing process writes through: each message goes to the job's log
    /// writer, prefixed with the process name, and to the task log only when asked.
    /// </summary>
    public class PublishProcessLogger : IPublishProcessLogger
    {
        private readonly ILogWriter _logWriter;
        private readonly IPublishingProcess _process;

        public PublishProcessLogger(ILogWriter logWriter, IPublishingProcess process)
        {
            _logWriter = logWriter;
            _process = process;
        }

        public void WriteInfo(String message, Boolean writeTaskLog)
        {
            Write(message, null, MessageSeverity.Info, writeTaskLog);
        }

        public void WriteInfo(String message, Exception ex, Boolean writeTaskLog)
        {
            Write(message, ex, MessageSeverity.Info, writeTaskLog);
        }

        public void WriteWarning(String message, Boolean writeTaskLog)
        {
            Write(message, null, MessageSeverity.Warning, writeTaskLog);
        }

        public void WriteWarning(String message, Exception ex, Boolean writeTaskLog)
        {
            Write(message, ex, MessageSeverity.Warning, writeTaskLog);
        }

        public void WriteError(String message, Boolean writeTaskLog)
        {
            Write(message, null, MessageSeverity.Error, writeTaskLog);
        }

        public void WriteError(String message, Exception ex, Boolean writeTaskLog)
        {
            Write(message, ex, MessageSeverity.Error, writeTaskLog);
        }

        private void Write(string message, Exception ex, MessageSeverity severity, bool writeTaskLog)
        {
            var msg = _process == null || string.IsNullOrEmpty(_process.Name) ? message : $"{_process.Name}: {message}";
            // A null task log message keeps the entry out of the task log.
            var taskLogMessage = writeTaskLog ? msg : null;
            if (ex == null)
                _logWriter.Write(msg, severity, taskLogMessage);
            else
                _logWriter.Write(msg, ex, severity, taskLogMessage);
        }
    }
}
