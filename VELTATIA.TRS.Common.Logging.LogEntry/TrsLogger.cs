/*
 * Base logger that sends each level call both to an overridable Log hook and to a log4net logger.
 * Every convenience overload wraps a LogMessage in a LogEntry and passes a null exception on to
 * the virtual method for its level. That method calls Log with the level number from LogLevel and
 * then writes to log4net. Subclasses such as AuditLogger override Log, Clear and Save to queue and
 * store entries; here those hooks do nothing. Initialize replaces the log4net logger named for
 * this class with one named for the given type.
 */
using System;
using System.Reflection;
using log4net;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Interface;

namespace VELTATIA.TRS.Common.Logging.LogEntry
{
    public class TrsLogger : ITrsLogger
    {
        private Type _type = null;
        /// <summary>
        /// Until Initialize runs, messages go to the logger named after TrsLogger itself.
        /// </summary>
        private ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private LogLevel _level = null;


        /// <summary>
        /// Created on first use and then reused, so each logger takes its level numbers from a
        /// single LogLevel instance.
        /// </summary>
        protected virtual LogLevel LogLevel
        {
            get
            {
                if(_level == null)
                {
                    _level = new LogLevel();
                }

                return _level;
            }
        }

        protected internal TrsLogger()
        {
            
        }

        public virtual void Initialize(Type type)
        {
            _type = type;
            _log = LogManager.GetLogger(_type);
        }

        protected virtual void Log(int level, ILogEntry logEntry, Exception exception)
        {
        }

        #region ITrsLogger 成员

        public void Fatal(LogMessage logMessage)
        {
            Fatal(new LogEntry(logMessage), null);
        }

        public void Fatal(ILogEntry logEntry)
        {
            Fatal(logEntry, null);
        }

        public void Fatal(LogMessage logMessage, Exception exception)
        {
            Fatal(new LogEntry(logMessage), exception);
        }

        public virtual void Fatal(ILogEntry logEntry, Exception exception)
        {
            // The hook runs before log4net, so a subclass has already recorded the entry even if
            // the log4net call then throws.
            Log(LogLevel.Fatal, logEntry, exception);
            	
            _log.Fatal(logEntry, exception);
        }

        public void Error(LogMessage logMessage)
        {
            Error(new LogEntry(logMessage), null);
        }

        public void Error(ILogEntry logEntry)
        {
            Error(logEntry, null);
        }

        public void Error(LogMessage logMessage, Exception exception)
        {
            Error(new LogEntry(logMessage), exception);
        }

        public virtual void Error(ILogEntry logEntry, Exception exception)
        {
            Log(LogLevel.Error, logEntry, exception);
            _log.Error(logEntry, exception);
        }

        public void Warn(LogMessage logMessage)
        {
            Warn(new LogEntry(logMessage), null);
        }

        public void Warn(ILogEntry logEntry)
        {
            Warn(logEntry, null);
        }

        public void Warn(LogMessage logMessage, Exception exception)
        {
            Warn(new LogEntry(logMessage), exception);
        }

        public virtual void Warn(ILogEntry logEntry, Exception exception)
        {
            Log(LogLevel.Warn, logEntry, exception);
            _log.Warn(logEntry, exception);
        }

        public void Info(LogMessage logMessage)
        {
            Info(new LogEntry(logMessage), null);
        }

        public void Info(ILogEntry logEntry)
        {
            Info(logEntry, null);
        }

        public void Info(LogMessage logMessage, Exception exception)
        {
            Info(new LogEntry(logMessage), exception);
        }

        public virtual void Info(ILogEntry logEntry, Exception exception)
        {
            Log(LogLevel.Info, logEntry, exception);
            // Info reaches log4net only when an exception is given; without one, only the Log hook
            // sees the entry.
            if (exception != null)
                _log.Info(logEntry, exception);
        }

        public void Debug(LogMessage logMessage)
        {
            Debug(new LogEntry(logMessage), null);
        }

        public void Debug(ILogEntry logEntry)
        {
            Debug(logEntry, null);
        }

        public void Debug(LogMessage logMessage, Exception exception)
        {
            Debug(new LogEntry(logMessage), exception);
        }

        public virtual void Debug(ILogEntry logEntry, Exception exception)
        {
            Log(LogLevel.Debug, logEntry, exception);
            	
            _log.Debug(logEntry, exception);
        }


        public void Success(LogMessage logMessage)
        {
            Success(new LogEntry(logMessage), null);
        }

        public void Success(ILogEntry logEntry)
        {
            Success(logEntry, null);
        }

        /// <summary>
        /// Success writes nothing to log4net. An entry with a null or empty LeafID is dropped;
        /// otherwise it goes to Log with level 5. The LogMessage-only overload builds an entry
        /// without a leaf ID, so that entry is always dropped.
        /// </summary>
        public virtual void Success(ILogEntry logEntry, Exception exception)
        {
            if(string.IsNullOrEmpty(logEntry.LeafID))
            {

            }
            else
                Log(LogLevel.Success, logEntry, exception);
        }

        public virtual void Clear()
        {
        }

        public virtual void Save()
        {
        }

        #endregion

        protected virtual string GetDescription(ILogEntry logEntry)
        {
            return null;
        }

        protected Type Type { get { return _type; } }
    }
}
