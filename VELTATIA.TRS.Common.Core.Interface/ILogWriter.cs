/*
 * Writes messages and exceptions at a MessageSeverity, with the log4net ILog exposed as Logger;
 * overloads take a raw string or an ILogMessage, plus optional task-log message text.
 */
using System;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface ILogWriter
    {
        ILog Logger { get; }

        string GetNewErrorId();

        void Write(Exception ex, MessageSeverity severity, string taskLogMessage);

        void Write(string msg,Exception ex, MessageSeverity severity, string taskLogMessage);

        /// <summary>
        /// One of two overloads that take a taskLogRemark alongside the taskLogMessage.
        /// </summary>
        void Write(string msg, Exception ex, MessageSeverity severity, string taskLogMessage, string taskLogRemark);

        void Write(string msg, MessageSeverity severity, string taskLogMessage);

        void Write(string msg, MessageSeverity severity);

        void Write(ILogMessage msg, Exception ex, string taskLogMessage);

        void Write(ILogMessage msg, Exception ex, string taskLogMessage, string taskLogRemark);

        void Write(ILogMessage msg, string taskLogMessage);
    }
}
