/*
 * Collects log entries in memory and later writes each one to the audit trail as an edit history
 * record. Calls from the TrsLogger level methods reach the overridden Log, which adds exception
 * details to the entry and queues it. Save turns every queued entry into a TrsHistory for the
 * current login user, sends it through the injected service helper, and then empties the queue.
 * Initialize must run before Log can fail, because the fallback logger is set only there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using log4net;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Interface;

namespace VELTATIA.TRS.Common.Logging.LogEntry
{
    public class AuditLogger : TrsLogger
    {
        private ILog _log = null;
        private List<ILogEntry> _logData = null;

        public AuditLogger()
        {
            _logData = new List<ILogEntry>();
        }

        public override void Initialize(Type type)
        {
            base.Initialize(type);

            _log = LogManager.GetLogger(type);
        }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper {get;set;}


        /// <summary>
        /// Walks the exception chain from the outermost exception inward. Each level adds five
        /// name/value pairs to the same entry object the caller passed. For example, an exception
        /// with one inner exception adds ten pairs, and names repeat.
        /// </summary>
        protected override void Log(int level, ILogEntry logEntry, Exception exception)
        {
            try{
                ILogEntry e = logEntry;

                for(;exception != null; exception = exception.InnerException)
                {
                    e.AddArguments(new NameValueItem("Exception HelpLink", exception.HelpLink),
                                   new NameValueItem("Exception Message", exception.Message),
                                   new NameValueItem("Exception Source", exception.Source),
                                   new NameValueItem("Exception StackTrace", exception.StackTrace),
                                   new NameValueItem("Exception Type", exception.GetType().FullName));
                }

                _logData.Add(e);
            }catch(Exception exp)
            {
                _log.Fatal("LogFailed", exp);
            }
        }

        public override void Clear()
        {
            _logData = new List<ILogEntry>();
        }

        public override void Save()
        {
            foreach(var entry in _logData)
            {
                // Each argument becomes one "Name:Value" string, so ("Exception Type",
                // "System.IO.IOException") becomes "Exception Type:System.IO.IOException".
                var arguments = entry.Arguments.Select(t => t.Name + ":" + t.Value).ToArray();

                IHistory history = new TrsHistory(GetServiceHelper().LoginService.User.ID, (int)HistoryKind.Edit, entry.ResourceName, arguments);

                GetServiceHelper().AuditTrailService.Audit(history);
            }

            // Clear is reached only after every entry has been audited; if Audit throws, the loop
            // stops and the remaining entries stay queued.
            Clear();
        }
    }
}
