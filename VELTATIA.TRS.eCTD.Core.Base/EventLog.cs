/*
 * Turns per-phase logging calls for compile, import, clone, archive, validation, auto-building,
 * auto-publishing and PDF validation into process-log records for the current job, and also writes
 * them to log4net. The convenience methods fix the process type and severity and hand off to
 * ProcessLog. ProcessLog flattens the arguments for log4net, swaps application and submission
 * wrappers for their handles, fills in the job's default process type, builds the record through
 * an injected factory and audits it. Separately, Log and LogCompileAutobuilding send history
 * entries through the service helper's audit trail service. HandleMessageException builds error
 * messages carrying an ID that is unique within this instance.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.eCTD.Core.Interface;
using log4net;
using Unity;

namespace VELTATIA.TRS.eCTD.Core.Base
{
    public class EventLog : IEventLog
    {
        private readonly ILog _log = log4net.LogManager.GetLogger(typeof(EventLog));

        private readonly VELTATIA.TRS.Job.Interface.IJob _job = null;
        private readonly IConfigurationSettings _settings = null;

        /// <summary>
        /// Error IDs already returned by GetNewErrorId on this instance; the list only grows.
        /// </summary>
        private readonly ArrayList _usedIdentifiers;

        /// <summary>
        /// Invoked anew for every record that ProcessLog audits.
        /// </summary>
        [Dependency]
        public Func<AuditTrailManager> CreateAuditTrailManager { get; set; }

        /// <summary>
        /// Record factories. The variants taking an IIdObject are used when a subject is present
        /// and the others when it is null; the LeafID pair serves the ProcessLog overload that
        /// takes a leaf ID.
        /// </summary>
        [Dependency]
        public Func<long, IIdObject, AgentProcessType, ErrorType, string, object[], IProcessLog> CreateProcessLogWith6Params { get; set; }

        [Dependency]
        public Func<long, AgentProcessType, ErrorType, string, object[], IProcessLog> CreateProcessLogWith5Params { get; set; }

        [Dependency]
        public Func<long, IIdObject, AgentProcessType, ErrorType, string, string, object[], IProcessLog> CreateProcessLogLeafIDWith7Params { get; set; }

        [Dependency]
        public Func<long, AgentProcessType, ErrorType, string, string, object[], IProcessLog> CreateProcessLogLeafIDWith6Params { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Resolved once through the injected factory and reused by Log and LogCompileAutobuilding.
        /// </summary>
        public IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        public EventLog()
        { }

        /// <summary>
        /// Takes the job from the settings. ProcessLog, HandleMessageException and Log read the job
        /// or settings stored here.
        /// </summary>
        public EventLog(IConfigurationSettings settings)
        {
            this._settings = settings;
            _job = settings.Job;
            _usedIdentifiers = new ArrayList();
        }

        private IServiceHelper _serviceHelper;

        #region IEventLog Methods

        /// <summary>
        /// The Compile, Import, Clone, Archive, Validation, AutoBuildingSubmission, AutoPublishing
        /// and Ectd4PdfValidation methods only fix the process type and severity. They pass a null
        /// exception where they take none and forward to ProcessLog.
        /// </summary>
        public void CompileError(IIdObject subject, string format, params object[] args)
        {
            CompileError(subject, null, format, args);
        }
        public void CompileError(IIdObject subject, Exception exception, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.Compile, ErrorType.Error, exception, format, args);
        }

        public void CompileWarning(IIdObject subject, string format, params object[] args)
        {
            CompileWarning(subject, null, format, args);
        }
        public void CompileWarning(IIdObject subject, Exception exception, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.Compile, ErrorType.Warning, exception, format, args);
        }
        
        public void ImportError(IIdObject subject, string format, params object[] args)
        {
            ImportError(subject, null, format, args);
        }
        public void ImportError(IIdObject subject, Exception exception, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.Import, ErrorType.Error, exception, format, args);
        }
        public void ImportWarning(IIdObject subject, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.Import, ErrorType.Warning, null, format, args);
        }

        public void CloneError(IIdObject subject, string format, params object[] args)
        {
            CloneError(subject, null, format, args);
        }
        public void CloneError(IIdObject subject, Exception exception, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.Clone, ErrorType.Error, exception, format, args);
        }
        public void CloneWarning(IIdObject subject, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.Clone, ErrorType.Warning, null, format, args);
        }

        public void ArchiveError(IIdObject subject, string format, params object[] args)
        {
            ArchiveError(subject, null, format, args);
        }
        public void ArchiveError(IIdObject subject, Exception exception, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.Archive, ErrorType.Error, exception, format, args);
        }
        public void ArchiveWarning(IIdObject subject, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.Archive, ErrorType.Warning, null, format, args);
        }
        public void ArchiveWarning(IIdObject subject, Exception exception, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.Archive, ErrorType.Warning, exception, format, args);
        }

        public void ValidationError(IIdObject subject, string format, params object[] args)
        {
            ValidationError(subject, null, format, args);
        }
        public void ValidationError(IIdObject subject, Exception exception, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.Validation, ErrorType.Error, exception, format, args);
        }
        public void ValidationWarning(IIdObject subject, string format, params object[] args)
        {
            ValidationWarning(subject, null, format, args);
        }
        public void ValidationWarning(IIdObject subject, Exception exception, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.Validation, ErrorType.Warning, exception, format, args);
        }

        public void AutoBuildingSubmissionError(IIdObject subject, string format, params object[] args)
        {
            AutoBuildingSubmissionError(subject, null, format, args);
        }

        public void AutoBuildingSubmissionError(IIdObject subject, Exception exception, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.AutoBuildingSubmission, ErrorType.Error, exception, format, args);
        }

        public void AutoBuildingSubmissionWarning(IIdObject subject, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.AutoBuildingSubmission, ErrorType.Warning, null, format, args);
        }

        /// <summary>
        /// Information severity reaches log4net at Warn level, since ProcessLog writes Error only
        /// for ErrorType.Error.
        /// </summary>
        public void AutoBuildingSubmissionInformation(IIdObject subject, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.AutoBuildingSubmission, ErrorType.Information, null, format, args);
        }

        public void AutoPublishingError(IIdObject subject, Exception exception, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.AutoPublishing, ErrorType.Error, exception, format, args);
        }

        public void AutoPublishingWarning(IIdObject subject, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.AutoPublishing, ErrorType.Warning, null, format, args);
        }

        public void AutoPublishingInformation(IIdObject subject, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.AutoPublishing, ErrorType.Information, null, format, args);
        }

        public void Ectd4PdfValidationError(IIdObject subject, Exception exception, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.Ectd4PdfValidation, ErrorType.Error, exception, format, args);
        }

        public void Ectd4PdfValidationWarning(IIdObject subject, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.Ectd4PdfValidation, ErrorType.Warning, null, format, args);
        }

        public void Ectd4PdfValidationInformation(IIdObject subject, string format, params object[] args)
        {
            ProcessLog(subject, AgentProcessType.Ectd4PdfValidation, ErrorType.Information, null, format, args);
        }

        /// <summary>
        /// Writes the entry to log4net, builds a process-log record for the job and audits it. It
        /// returns the record, or null if any step throws, and the failure is then logged only at
        /// Debug.
        /// </summary>
        public virtual IProcessLog ProcessLog(
            IIdObject subject, AgentProcessType processType, ErrorType errorType, Exception exception,
            string format, params object[] args)
        {
            try
            {
                // A null args array throws here and lands in the catch, so the method returns
                // null.
                string[] objArray = new string[args.Length];

                for (int i = 0; i < args.Length; ++i)
                {
                    // Null arguments are replaced with empty strings in the caller's own array, so
                    // the record factory below also sees the empty strings.
                    if (null == args[i]) args[i] = string.Empty;
                    objArray[i] = args[i].ToString();
                }

                // Arguments are joined rather than formatted into the text. For example, format
                // "Leaf {0} missing" with args {"a", null} logs "Leaf {0} missing: a, ".
                string argumentString = string.Join(", ", objArray);

                // The exception goes only to log4net; the record is built from format and args.
                if (errorType == ErrorType.Error)
                _log.Error(string.Format("{0}: {1}", format, argumentString), exception);
                else
                _log.Warn(string.Format("{0}: {1}", format, argumentString), exception);

                // Wrappers are swapped for their Handle. The SubmissionBase test runs after the
                // ApplicationBase one, so it also sees any handle just taken.
                if (subject is ApplicationBase)
                    subject = ((ApplicationBase)subject).Handle;
                if (subject is SubmissionBase)
                    subject = ((SubmissionBase)subject).Handle;

                // Unknown is replaced by the job's default process type before the record is
                // built.
                if (AgentProcessType.Unknown == processType)
                    processType = this._job.DefaultProcessType;

                IProcessLog log = null;
                if (subject != null)
                {
                    log = CreateProcessLogWith6Params(_job.ID, subject, processType, errorType, format, args);
                }
                else
                {
                    log = CreateProcessLogWith5Params(_job.ID, processType, errorType, format, args);
                }

                CreateAuditTrailManager().Audit(log);
                return log;
            }
            catch (Exception e)
            {
                _log.Debug("Failed to log.", e);
            }

            return null;
        }

        /// <summary>
        /// Follows the same steps as the overload above, with the leaf ID passed through to the
        /// record factory.
        /// </summary>
        public virtual IProcessLog ProcessLog(
            IIdObject subject, AgentProcessType processType, ErrorType errorType, Exception exception,
            string format, string leafID, params object[] args)
        {
            try
            {
                string[] objArray = new string[args.Length];

                for (int i = 0; i < args.Length; ++i)
                {
                    if (null == args[i]) args[i] = string.Empty;
                    objArray[i] = args[i].ToString();
                }

                string argumentString = string.Join(", ", objArray);

                if (errorType == ErrorType.Error)
                    _log.Error(string.Format("{0}: {1}", format, argumentString), exception);
                else
                    _log.Warn(string.Format("{0}: {1}", format, argumentString), exception);

                if (subject is ApplicationBase)
                    subject = ((ApplicationBase)subject).Handle;
                if (subject is SubmissionBase)
                    subject = ((SubmissionBase)subject).Handle;

                if (AgentProcessType.Unknown == processType)
                    processType = this._job.DefaultProcessType;

                IProcessLog log = null;
                if (subject != null)
                {
                    log = CreateProcessLogLeafIDWith7Params(_job.ID, subject, processType, errorType, format, leafID, args);
                }
                else
                {
                    log = CreateProcessLogLeafIDWith6Params(_job.ID, processType, errorType, format, leafID, args);
                }

                CreateAuditTrailManager().Audit(log);
                return log;
            }
            catch (Exception e)
            {
                _log.Debug("Failed to log.", e);
            }

            return null;
        }

        /// <summary>
        /// SubmissionBase maps to the same code as ISubmission. Other subjects take the code of the
        /// first interface they match, checked in the order listed.
        /// </summary>
        private static int GetType(IIdObject subject)
        {
            return (subject is SubmissionBase) ? 2 : GetSubjectType(subject);
        }

        private static int GetSubjectType(IIdObject obj)
        {
            if (obj is IEctdApplication) return 1;
            if (obj is ISubmission) return 2;
            if (obj is IFolderObject) return 3;
            if (obj is ILeafObject) return 4;
            if (obj is Comment) return 5;
            if (obj is IMetaData) return 6;
            if (obj is ISecurityObject) return 7;

            // An unmatched subject throws; Log catches this and drops the history entry.
            throw new ArgumentOutOfRangeException();
        }
        #endregion

        /// <summary>
        /// Sends a history entry for the subject through the audit trail service, with the user
        /// name taken from settings, or null when the settings or user are missing. A null subject
        /// or an unmatched type throws inside the try, so nothing is recorded and only a Debug
        /// message is written.
        /// </summary>
        public void Log(IIdObject subject, string format, params string[] args)
        {
            try
            {
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(_settings?.User?.Name, subject.ID, GetType(subject), format, args));
                // The debug text labels the format as the history Id.
                _log.DebugFormat("History Id: {0}, Arguments: {1}", format, string.Join(", ", args));
            }
            catch (Exception e)
            {
                _log.Debug("Failed to log for History.", e);
            }
        }

        /// <summary>
        /// With functionName "Compile", ID "1A2B" and job 42, it logs "Compile Error:(ID:1A2B, Job
        /// ID:42) Job Failed." and returns that text plus a pointer to the log. The ID ties the
        /// user's message to its log entry.
        /// </summary>
        public string HandleMessageException(string functionName, Exception exception)
        {
            string errorID = GetNewErrorId();
            string errorMessage = functionName + " Error:(ID:" + errorID + ", Job ID:" + this._job.ID.ToString() + ") Job Failed.";

            _log.Error(errorMessage, exception);
            return errorMessage + " Please check the log for more details on the exception.";
        }

        /// <summary>
        /// Draws random numbers from RandomHelper between 0 and int.MaxValue and renders them as
        /// uppercase hex (255 becomes "FF"). It repeats until a value this instance has not yet
        /// handed out appears, then records and returns it.
        /// </summary>
        public string GetNewErrorId()
        {
            while (true)
            {
                string errorId = VELTATIA.TRS.Common.Utility.Helper.RandomHelper.GetRandomNumber(0, int.MaxValue).ToString("X");

                if (!_usedIdentifiers.Contains(errorId))
                {
                    _usedIdentifiers.Add(errorId);
                    return errorId;
                }
            }
        }

        /// <summary>
        /// Reads the job from the settings argument, not from the instance's own settings. The
        /// history entry uses the job's ID, with the queue type and the job's item and sub-item
        /// names as arguments; failures are logged at Debug and swallowed.
        /// </summary>
        public void LogCompileAutobuilding(IConfigurationSettings settings, string format, VELTATIA.TRS.Job.Interface.Enums.JobQueueType jopType)
        {
            try
            {
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(settings.Job.UserName, settings.Job.ID, 12, format, new string[] { jopType.ToString(), settings.Job.DataModel.ItemName, settings.Job.DataModel.SubItemName }));
            }
            catch (Exception e)
            {
                _log.Debug("Failed to log for History.", e);
            }
        }
    }
}
