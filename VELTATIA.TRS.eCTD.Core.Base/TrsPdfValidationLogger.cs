/*
 * Logger that turns log calls into event-log entries for the context's current submission.
 * Initialize sets the process type from the logged type. Each message key is then prefixed as
 * level.processType.key.argumentCount before EventLog.ProcessLog is called, and a non-null result
 * is passed to AddLogEvent subscribers. The severity for a key comes from the regional schema's
 * log levels, which are loaded once under a lock and fall back to an empty collection on failure.
 * CreateInstance must run before logging because it creates the event log, and SetLeafID switches
 * entry logging to the overload that carries a leaf id.
 */
using System;

namespace VELTATIA.TRS.eCTD.Core.Base
{
    public class TrsPdfValidationLogger : Common.Logging.LogEntry.TrsLogger, Interface.ILogger
    {
        private EventLog _eventLog = null;

        private Interface.ILogLevelCollection _levels = null;

        private readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(Logger));
        private readonly Interface.IContext _context = null;
        /// <summary>
        /// Stays None until Initialize recognises the type. In the log-entry path, None also means
        /// the resource name is passed on without a prefix.
        /// </summary>
        private Common.Data.Interface.Enums.AgentProcessType _processType = Common.Data.Interface.Enums.AgentProcessType.None;

        /// <summary>
        /// Guards the one-time load of _levels.
        /// </summary>
        private readonly object lockObject = new object();

        public TrsPdfValidationLogger(Interface.IContext context)
        {
            _context = context;
        }

        [global::Unity.Dependency]
        public Func<Interface.IConfigurationSettings, EventLog> CreateEventLog { get; set; }
        
        [global::Unity.Dependency]
        public Func<Common.Core.Interface.ITemplate, Common.Core.Interface.ITemplate, Interface.ISchemas> GetSchemas { get; set; }
        
        [global::Unity.Dependency]
        public Lazy<Common.Logging.LogEntry.LogMessages> LogMessages { get; set; }

        /// <summary>
        /// Container-invoked setup that builds the event log from the context's current settings;
        /// every logging method depends on it.
        /// </summary>
        [global::Unity.InjectionMethod]
        public void CreateInstance()
        {
            this._eventLog = this.CreateEventLog(_context.CurrentSettings);
        }

        /// <summary>
        /// Checks compiler first, then import, then validation, and the first match wins. Any other
        /// type keeps the current value.
        /// </summary>
        public override void Initialize(Type type)
        {
            base.Initialize(type);

            if (typeof(Compile.BaseCompiler).IsAssignableFrom(type))
                _processType = Common.Data.Interface.Enums.AgentProcessType.Compile;
            else if (typeof(Import.BaseImport).IsAssignableFrom(type))
                _processType = Common.Data.Interface.Enums.AgentProcessType.Import;
            else if (typeof(Validation.Core.Interface.IValidation).IsAssignableFrom(type))
                _processType = Common.Data.Interface.Enums.AgentProcessType.Validate;
        }

        /// <summary>
        /// Always logs at Warning level without consulting Levels, and does not raise AddLogEvent.
        /// Example: key "K" with 2 arguments during validation becomes "Warning.Validate.K.2".
        /// </summary>
        public virtual void Warn(string format, params object[] args)
        {
            var level = Common.Data.Interface.Enums.ErrorType.Warning;

            format = string.Format("{0}.{1}.{2}.{3}", level, _processType, format, args.Length);

            this._eventLog.ProcessLog(GetEctdSubmission(), _processType, level, null, format, args);
        }

        public override void Success(Common.Logging.Interface.ILogEntry logEntry, Exception exception)
        {
            this.Log(LogLevel.Success, logEntry, exception);
        }

        public virtual void Log(string format, params object[] args)
        {
            this.Log(null, format, args);
        }

        /// <summary>
        /// A non-null exception adds its message as one more argument, so the count in the key
        /// includes it. The level is chosen from the unprefixed key: for example key "K" with one
        /// argument and an exception becomes "level.process.K.2".
        /// </summary>
        public virtual void Log(Exception exception, string format, params object[] args)
        {
            var argsList = new System.Collections.ArrayList(args);

            if (exception != null)
                argsList.Add(exception.Message);

            var level = Levels.SelectSingleLevel(format);

            format = string.Format("{0}.{1}.{2}.{3}", level, _processType, format, argsList.Count);

            var result = this._eventLog.ProcessLog( GetEctdSubmission(), _processType, level, exception, format, argsList.ToArray());

            if (AddLogEvent != null && result != null)
            {
                AddLogEvent(this, result);
            }
        }

        protected override void Log(int level, Common.Logging.Interface.ILogEntry logEntry, Exception exception)
        {
            try
            {
                // The severity is looked up by resource name, and the base logger's numeric level
                // is passed along with it.
                var processLevel = Levels.SelectSingleLevel(logEntry.ResourceName, level);
                System.Collections.ArrayList args = new System.Collections.ArrayList();
                foreach (Common.Data.Interface.INameValueItem item in logEntry.Arguments)
                    args.Add(string.Format("{0}:{1}", item.Name, item.Value).TrimStart(':'));

                
                // Adds five descriptive arguments per exception, following InnerException down the
                // whole chain.
                while (exception != null)
                {
                    args.Add($"Exception Message:'{exception.Message}'");
                    args.Add($"Exception StackTrace:'{exception.StackTrace}'");
                    args.Add($"Exception Type:'{exception.GetType().FullName}'");
                    args.Add($"Exception Source:'{exception.Source}'");
                    args.Add($"Exception HelpLink:'{exception.HelpLink}'");

                    exception = exception.InnerException;
                }

                // The count suffix is capped at 6: two named arguments plus one exception (five
                // entries) give 7, written as 6.
                var resourceName = _processType == Common.Data.Interface.Enums.AgentProcessType.None ? logEntry.ResourceName : string.Format("{0}.{1}.{2}.{3}", processLevel, _processType, logEntry.ResourceName, Math.Min(6, args.Count));

                // A leaf id set through SetLeafID selects the ProcessLog overload that records it.
                if (string.IsNullOrEmpty(_leafId))
                {
                    var result = this._eventLog.ProcessLog(GetEctdSubmission(), _processType, processLevel, exception, resourceName, args.ToArray());
                    if (AddLogEvent != null && result != null)
                    {
                        AddLogEvent(this, result);
                    }
                }
                else
                {
                    var result = this._eventLog.ProcessLog(GetEctdSubmission(), _processType, processLevel, exception, resourceName, _leafId, args.ToArray());
                    if (AddLogEvent != null && result != null)
                    {
                        AddLogEvent(this, result);
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure while building or sending the entry is logged as fatal through
                // log4net instead of reaching the caller.
                _log.Fatal(this.LogMessages.Value.LogFailed, exc);
            }
        }

        /// <summary>
        /// Loaded once under the lock. If the current submission is an XML submission, its regional
        /// document's schema levels are used. Otherwise the schemas come from the submission
        /// context, or are built from the XML submission's ICH and regional templates when there is
        /// no context or handle.
        /// </summary>
        private Interface.ILogLevelCollection Levels
        {
            get
            {
                lock (lockObject)
                {
                    if (_levels == null)
                    {
                        try
                        {
                            var ctx = this.GetEctdSubmission();
                            if (_context.CurrentSubmission is Interface.Xml.IXmlSubmission xmlSubmission)
                            {
                                _levels = xmlSubmission.Documents.Regional.Schema.LogLevels;
                            }
                            else
                            {
                                xmlSubmission = GetXmlSubmission();
                                Interface.Xml.IXmlSubmission xmlSubmission1 = xmlSubmission;
                                var schemas = ctx == null || ctx.Handle == null ?
                                    this.GetSchemas(xmlSubmission1.Handle.IchNodeGroup.Template, xmlSubmission1.Handle.RegionalNodeGroup.Template) :
                                    ctx.Schemas;
                                _levels = schemas.Regional.LogLevels;
                            }
                        }
                        catch (Exception exception)
                        {
                            _log.Error("failed to load levels", exception);
                            // An empty collection is cached after a failure, so the load is not
                            // retried.
                            _levels = new LogLevelCollection(new Common.Configuration.Base.eCTD.LogLevel[0]);
                        }
                    }

                    return _levels;
                }
            }
        }

        /// <summary>
        /// Returns null when there is no current submission. Otherwise returns the submission
        /// itself if it is a SubmissionBase, else its auxiliary submission.
        /// </summary>
        public Interface.Agents.ISubmissionBase GetEctdSubmission()
        {
            var submission = _context.CurrentSubmission;

            if (submission == null)
            {
                return null;
            }

            return (submission as Agents.SubmissionBase) ?? submission.AuxiliarySubmission;
        }

        /// <summary>
        /// Like GetEctdSubmission, but the fallback is a hard cast, so an auxiliary submission that
        /// is not an IXmlSubmission throws InvalidCastException.
        /// </summary>
        public Interface.Xml.IXmlSubmission GetXmlSubmission()
        {
            var submission = _context.CurrentSubmission;

            if (submission == null)
            {
                return null;
            }

            return (submission as Interface.Xml.IXmlSubmission) ?? (Interface.Xml.IXmlSubmission)submission.AuxiliarySubmission;
        }

        private string _leafId;

        /// <summary>
        /// The id stays in effect for every later entry until it is replaced; null or empty returns
        /// entry logging to the overload without a leaf id.
        /// </summary>
        public void SetLeafID(string id)
        {
            _leafId = id;
        }

        /// <summary>
        /// Raised by both Log overloads and by entry logging whenever ProcessLog returns a result,
        /// but never by Warn.
        /// </summary>
        public event AddLogEventHandler AddLogEvent;
    }
}
