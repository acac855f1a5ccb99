/*
 * Sends job log messages at four severities to a log4net logger and, when a task-log message is
 * given, also to the job's task log, which it gets from an injected factory. Every Write overload
 * switches on severity in the same way. Error and Warning take a fresh hexadecimal ID from
 * GetNewErrorId and put it, with the job's ID, into the log4net line. They also append it to the
 * task-log text so both entries can be matched. Info and Debug use no ID and omit the job ID. The
 * overloads differ in where the text comes from, whether an exception object reaches log4net, and
 * whether a remark is passed on.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Job.Interface;

using log4net;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// 操作LOG 対象クラス
    /// </summary>
    public class LogWriter : ILogWriter
    {
        /// <summary>
        /// error ログで使用するエラーの一意な識別子を管理するリスト
        /// </summary>
        private readonly ArrayList _usedIdentifiers;
        /// <summary>
        /// The job whose ID goes into Error and Warning lines and which is handed to CreateTaskLog;
        /// it is set once in the constructor.
        /// </summary>
        private readonly IJob _job;

        /// <summary>
        /// Unity fills this factory by property injection after construction. It must be set before
        /// any Write call that reaches the task log, because TaskLogger invokes it without checking
        /// for null.
        /// </summary>
        [Dependency]
        public Func<IJob, ITaskLog> CreateTaskLog { get; set; }

        /// <summary>
        /// ロガーの取得
        /// </summary>
        public ILog Logger { get; }

        /// <summary>
        /// タスクロガーの取得
        /// </summary>
        public ITaskLog TaskLogger
        {
            // Invokes the factory on every access instead of caching the result, so each task-log
            // write asks CreateTaskLog for the logger of _job again.
            get { return CreateTaskLog(_job); }
        }

        /// <summary>
        /// The ID list starts empty for each instance, so IDs are unique only among those issued by
        /// one LogWriter.
        /// </summary>
        public LogWriter(ILog log, IJob job)
        {
            _usedIdentifiers = new ArrayList();
            Logger = log;
            _job = job;
        }

        /// <summary>
        /// Returns an uppercase hexadecimal ID that this instance has not returned before, and
        /// records it so it cannot be issued again.
        /// </summary>
        public string GetNewErrorId()
        {
            // Keeps drawing until a value not yet in the list appears. Each check is a linear
            // ArrayList.Contains over every ID issued so far.
            while (true)
            {
                // Format "X" gives uppercase hex without padding, so IDs vary in length; for
                // example 255 becomes "FF" and 4096 becomes "1000".
                string identifier = RandomHelper.GetRandomNumber(0, int.MaxValue).ToString("X");
                if (!_usedIdentifiers.Contains(identifier))
                {
                    _usedIdentifiers.Add(identifier);
                    return identifier;
                }
            }
        }

        /// <summary>
        /// The logged text comes from the exception itself, so ex must be non-null in every branch.
        /// Error, Warning and Debug write ex.Message and ex.StackTrace as plain text, while Info
        /// writes only ex.Message.
        /// </summary>
        public void Write(Exception ex, MessageSeverity severity, string taskLogMessage)
        {
            // A severity outside the four cases matches no branch, so nothing is logged and no ID
            // is used up.
            switch (severity)
            {
                case MessageSeverity.Error:
                    var errorId = GetNewErrorId();
                    // Example with ID "1F", job 42 and message "Timeout": the line is "Publisher
                    // Error:(Error ID:1F, Job ID:42) Timeout Job Failed." followed by the stack
                    // trace. Only this overload labels the ID "Error ID:"; all the others write
                    // "ID:".
                    Logger.Error("Publisher Error:(Error ID:" + errorId + ", Job ID:" + _job.ID + ") " + ex.Message + " Job Failed. \n Stack Trace: " + ex.StackTrace);
                    // The task-log entry carries the same ID appended to the caller's text, which
                    // is what links it to the log4net line above.
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                    {
                        TaskLogger.WriteTaskLog(ErrorType.Error, taskLogMessage + " ID:" + errorId, string.Empty);
                    }
                    break;
                case MessageSeverity.Warning:
                    var warnId = GetNewErrorId();
                    Logger.Warn("Publisher Warning:(ID:" + warnId + ", Job ID:" + _job.ID + ") " + ex.Message + "\n Stack Trace: " + ex.StackTrace);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                    {
                        TaskLogger.WriteTaskLog(ErrorType.Warning, taskLogMessage + " ID:" + warnId, string.Empty);
                    }
                    break;
                case MessageSeverity.Info:
                    // Info draws no ID, so no entry is added to _usedIdentifiers, and the line
                    // holds neither the job ID nor a stack trace.
                    Logger.Info("Publisher Info: " + ex.Message);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                        TaskLogger.WriteTaskLog(ErrorType.Information, taskLogMessage, string.Empty);
                    break;
                case MessageSeverity.Debug:
                    Logger.Debug("Publisher Debug Information: " + ex.Message + " \n Stack Trace: " + ex.StackTrace);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                        TaskLogger.WriteTaskLog(ErrorType.Warning, taskLogMessage, string.Empty);
                    break;
            }
        }

        /// <summary>
        /// Same layout as the exception overload, with message text only and no stack trace.
        /// </summary>
        /// <summary>
        /// Logs the message only; nothing goes to the job's task log.
        /// </summary>
        public void Write(string msg, MessageSeverity severity)
        {
            Write(msg, severity, string.Empty);
        }

        /// <summary>
        /// Same branching as the exception overload, but msg is logged exactly as given, with no
        /// stack trace and no exception object.
        /// </summary>
        public void Write(string msg, MessageSeverity severity, string taskLogMessage)
        {
            switch (severity)
            {
                case MessageSeverity.Error:
                    var errorId = GetNewErrorId();
                    // Example with ID "A0", job 5 and msg "No pages": the line is "Publisher
                    // Error:(ID:A0, Job ID:5) No pages Job Failed.", and a taskLogMessage of
                    // "Export stopped" becomes "Export stopped ID:A0" in the task log.
                    Logger.Error("Publisher Error:(ID:" + errorId + ", Job ID:" + _job.ID + ") " + msg + " Job Failed.");
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                    {
                        TaskLogger.WriteTaskLog(ErrorType.Error, taskLogMessage + " ID:" + errorId, string.Empty);
                    }
                    break;
                case MessageSeverity.Warning:
                    var warnId = GetNewErrorId();
                    Logger.Warn("Publisher Warning:(ID:" + warnId + ", Job ID:" + _job.ID + ") " + msg);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                    {
                        TaskLogger.WriteTaskLog(ErrorType.Warning, taskLogMessage + " ID:" + warnId, string.Empty);
                    }
                    break;
                case MessageSeverity.Info:
                    Logger.Info("Publisher Info: " + msg);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                        TaskLogger.WriteTaskLog(ErrorType.Information, taskLogMessage, string.Empty);
                    break;
                case MessageSeverity.Debug:
                    Logger.Debug("Publisher Debug Information: " + msg);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                        TaskLogger.WriteTaskLog(ErrorType.Warning, taskLogMessage, string.Empty);
                    break;
            }
        }

        /// <summary>
        /// Passes ex to the log4net overload that takes an exception as its second argument.
        /// log4net then renders the exception in its own layout instead of this code concatenating
        /// it, and ex is never dereferenced here.
        /// </summary>
        public void Write(string msg, Exception ex, MessageSeverity severity, string taskLogMessage)
        {
            switch (severity)
            {
                case MessageSeverity.Error:
                    var errorId = GetNewErrorId();
                    // The ID and job ID sit in the message text; the exception details follow in
                    // whatever form the log4net layout gives them.
                    Logger.Error("Publisher Error:(ID:" + errorId + ", Job ID:" + _job.ID + ") " + msg + " Job Failed.", ex);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                    {
                        TaskLogger.WriteTaskLog(ErrorType.Error, taskLogMessage + " ID:" + errorId, string.Empty);
                    }
                    break;
                case MessageSeverity.Warning:
                    var warnId = GetNewErrorId();
                    Logger.Warn("Publisher Warning:(ID:" + warnId + ", Job ID:" + _job.ID + ") " + msg, ex);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                    {
                        TaskLogger.WriteTaskLog(ErrorType.Warning, taskLogMessage + " ID:" + warnId, string.Empty);
                    }
                    break;
                case MessageSeverity.Info:
                    Logger.Info("Publisher Info: " + msg, ex);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                        TaskLogger.WriteTaskLog(ErrorType.Information, taskLogMessage, string.Empty);
                    break;
                case MessageSeverity.Debug:
                    Logger.Debug("Publisher Debug Information: " + msg, ex);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                        TaskLogger.WriteTaskLog(ErrorType.Warning, taskLogMessage, string.Empty);
                    break;
            }
        }

        /// <summary>
        /// Identical to the previous overload, except that taskLogRemark is passed as the third
        /// argument of WriteTaskLog in every branch instead of an empty string.
        /// </summary>
        public void Write(string msg, Exception ex, MessageSeverity severity, string taskLogMessage, string taskLogRemark)
        {
            switch (severity)
            {
                case MessageSeverity.Error:
                    var errorId = GetNewErrorId();
                    Logger.Error("Publisher Error:(ID:" + errorId + ", Job ID:" + _job.ID + ") " + msg + " Job Failed.", ex);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                    {
                        // The remark goes through unchanged; only the message text gets the ID
                        // suffix.
                        TaskLogger.WriteTaskLog(ErrorType.Error, taskLogMessage + " ID:" + errorId, taskLogRemark);
                    }
                    break;
                case MessageSeverity.Warning:
                    var warnId = GetNewErrorId();
                    Logger.Warn("Publisher Warning:(ID:" + warnId + ", Job ID:" + _job.ID + ") " + msg, ex);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                    {
                        TaskLogger.WriteTaskLog(ErrorType.Warning, taskLogMessage + " ID:" + warnId, taskLogRemark);
                    }
                    break;
                case MessageSeverity.Info:
                    Logger.Info("Publisher Info: " + msg, ex);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                        TaskLogger.WriteTaskLog(ErrorType.Information, taskLogMessage, taskLogRemark);
                    break;
                case MessageSeverity.Debug:
                    Logger.Debug("Publisher Debug Information: " + msg, ex);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                        TaskLogger.WriteTaskLog(ErrorType.Warning, taskLogMessage, taskLogRemark);
                    break;
            }
        }

        /// <summary>
        /// Both severity and text come from the ILogMessage, so msg must be non-null. Its Severity
        /// picks the branch just as the severity parameter does elsewhere.
        /// </summary>
        public void Write(ILogMessage msg, string taskLogMessage)
        {
            // Switching on msg.Severity means a message object carries its own level, and the
            // caller cannot override it here.
            switch (msg.Severity)
            {
                case MessageSeverity.Error:
                    var errorId = GetNewErrorId();
                    Logger.Error("Publisher Error:(ID:" + errorId + ", Job ID:" + _job.ID + ") " + msg.Message + " Job Failed.");
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                    {
                        TaskLogger.WriteTaskLog(ErrorType.Error, taskLogMessage + " ID:" + errorId, string.Empty);
                    }
                    break;
                case MessageSeverity.Warning:
                    var warnId = GetNewErrorId();
                    Logger.Warn("Publisher Warning:(ID:" + warnId + ", Job ID:" + _job.ID + ") " + msg.Message);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                    {
                        TaskLogger.WriteTaskLog(ErrorType.Warning, taskLogMessage + " ID:" + warnId, string.Empty);
                    }
                    break;
                case MessageSeverity.Info:
                    Logger.Info("Publisher Info: " + msg.Message);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                        TaskLogger.WriteTaskLog(ErrorType.Information, taskLogMessage, string.Empty);
                    break;
                case MessageSeverity.Debug:
                    Logger.Debug("Publisher Debug Information: " + msg.Message);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                        TaskLogger.WriteTaskLog(ErrorType.Warning, taskLogMessage, string.Empty);
                    break;
            }
        }

        /// <summary>
        /// Works like the ILogMessage overload above, with ex added to every log4net call.
        /// </summary>
        public void Write(ILogMessage msg, Exception ex, string taskLogMessage)
        {
            switch (msg.Severity)
            {
                case MessageSeverity.Error:
                    var errorId = GetNewErrorId();
                    Logger.Error("Publisher Error:(ID:" + errorId + ", Job ID:" + _job.ID + ") " + msg.Message + " Job Failed.", ex);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                    {
                        TaskLogger.WriteTaskLog(ErrorType.Error, taskLogMessage + " ID:" + errorId, string.Empty);
                    }
                    break;
                case MessageSeverity.Warning:
                    var warnId = GetNewErrorId();
                    Logger.Warn("Publisher Warning:(ID:" + warnId + ", Job ID:" + _job.ID + ") " + msg.Message, ex);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                    {
                        TaskLogger.WriteTaskLog(ErrorType.Warning, taskLogMessage + " ID:" + warnId, string.Empty);
                    }
                    break;
                case MessageSeverity.Info:
                    Logger.Info("Publisher Info: " + msg.Message, ex);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                        TaskLogger.WriteTaskLog(ErrorType.Information, taskLogMessage, string.Empty);
                    break;
                case MessageSeverity.Debug:
                    Logger.Debug("Publisher Debug Information: " + msg.Message, ex);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                        TaskLogger.WriteTaskLog(ErrorType.Warning, taskLogMessage, string.Empty);
                    break;
            }
        }

        /// <summary>
        /// Works like the previous overload, and also forwards taskLogRemark to every task-log
        /// write.
        /// </summary>
        public void Write(ILogMessage msg, Exception ex, string taskLogMessage, string taskLogRemark)
        {
            switch (msg.Severity)
            {
                case MessageSeverity.Error:
                    var errorId = GetNewErrorId();
                    Logger.Error("Publisher Error:(ID:" + errorId + ", Job ID:" + _job.ID + ") " + msg.Message + " Job Failed.", ex);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                    {
                        // The ID is appended to the task-log message, not to the remark.
                        TaskLogger.WriteTaskLog(ErrorType.Error, taskLogMessage + " ID:" + errorId, taskLogRemark);
                    }
                    break;
                case MessageSeverity.Warning:
                    var warnId = GetNewErrorId();
                    Logger.Warn("Publisher Warning:(ID:" + warnId + ", Job ID:" + _job.ID + ") " + msg.Message, ex);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                    {
                        TaskLogger.WriteTaskLog(ErrorType.Warning, taskLogMessage + " ID:" + warnId, taskLogRemark);
                    }
                    break;
                case MessageSeverity.Info:
                    Logger.Info("Publisher Info: " + msg.Message, ex);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                        TaskLogger.WriteTaskLog(ErrorType.Information, taskLogMessage, taskLogRemark);
                    break;
                case MessageSeverity.Debug:
                    Logger.Debug("Publisher Debug Information: " + msg.Message, ex);
                    if (!StringHelper.IsNullOrEmpty(taskLogMessage, true))
                        TaskLogger.WriteTaskLog(ErrorType.Warning, taskLogMessage, taskLogRemark);
                    break;
            }
        }
        
    }
}
