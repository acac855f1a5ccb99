using System;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Logging.Interface
{
    public interface ITrsLogger
    {
        void Initialize(Type type);

        void Fatal(LogMessage logMessage);

        void Fatal(ILogEntry logEntry);

        void Fatal(LogMessage logMessage, Exception exception);

        void Fatal(ILogEntry logEntry, Exception exception);

        void Error(LogMessage logMessage);

        void Error(ILogEntry logEntry);

        void Error(LogMessage logMessage, Exception exception);

        void Error(ILogEntry logEntry, Exception exception);

        void Warn(LogMessage logMessage);

        void Warn(ILogEntry logEntry);

        void Warn(LogMessage logMessage, Exception exception);

        void Warn(ILogEntry logEntry, Exception exception);

        void Info(LogMessage logMessage);

        void Info(ILogEntry logEntry);

        void Info(LogMessage logMessage, Exception exception);

        void Info(ILogEntry logEntry, Exception exception);

        void Debug(LogMessage logMessage);

        void Debug(ILogEntry logEntry);

        void Debug(LogMessage logMessage, Exception exception);

        void Debug(ILogEntry logEntry, Exception exception);

        void Success(LogMessage logMessage);

        void Success(ILogEntry logEntry);

        void Success(ILogEntry logEntry, Exception exception);

        void Clear();

        void Save();
    }
}
