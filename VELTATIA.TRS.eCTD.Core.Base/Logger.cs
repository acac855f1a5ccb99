/*
 * Turns log calls into process logs on an injected EventLog, tied to the current submission, and
 * raises AddLogEvent for each process log returned. Initialize classifies the logged type as
 * compile, import or validate. That process type is part of the resource key
 * "ErrorType.ProcessType.Name.Count". The error type comes from a level collection loaded once,
 * lazily, from the submission's regional schema. Unity runs the constructor, then property
 * injection, then CreateInstance, which creates the EventLog, so nothing can be logged before that
 * sequence completes.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.eCTD.Core.Base.Compile;
using VELTATIA.TRS.eCTD.Core.Base.Import;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Validation.Core.Interface;
using Unity;
using log4net;
using VELTATIA.TRS.Common.Configuration.Base.eCTD;
using VELTATIA.TRS.Common.Configuration.Interface;
using ITemplate = VELTATIA.TRS.Common.Core.Interface.ITemplate;

namespace VELTATIA.TRS.eCTD.Core.Base
{
	/// <summary>
	/// Logger
	/// </summary>
	public class Logger : TrsLogger, ILogger
	{
		/// <summary>
		/// Occurs when [add log event].
		/// </summary>
		public event AddLogEventHandler AddLogEvent = null;

		/// <!--deps CreateEventLog-->
		[Dependency]
		public Func<IConfigurationSettings, EventLog> CreateEventLog { get; set; }

		/// <!--deps GetSchemas-->
		[Dependency]
		public Func<ITemplate, ITemplate, ISchemas> GetSchemas { get; set; }

		/// <!--deps LogMessages-->
		[Dependency]
		public Lazy<LogMessages> LogMessages { get; set; }
		#region Fields

		/// <summary>
		/// Stays null until CreateInstance runs.
		/// </summary>
		private EventLog _eventLog = null;
		/// <summary>
		/// Cached after the first load, even when the load fails; see Levels.
		/// </summary>
		private ILogLevelCollection _levels = null;
		private readonly ILog _log = log4net.LogManager.GetLogger(typeof(Logger));
		private readonly IContext _context = null;
		/// <summary>
		/// Stays None for types that are not a compiler, importer or validation. The protected Log
		/// then uses the bare resource name as its message.
		/// </summary>
		private AgentProcessType _processType = AgentProcessType.None;
		private readonly object lockObject = new object();
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="Logger"/> class.
		/// </summary>
		/// <param name="context">The context.</param>
		public Logger(IContext context)
		{
			_context = context;
		}

		/// <summary>
		/// Used to [execute code when initializing object]
		/// Notice: Method Injection method executed after Constructor method.
		/// Do what you want to do during initializing Constructor method can not provide object.
		/// </summary>
		[InjectionMethod]
		public void CreateInstance()
		{
			_eventLog = this.CreateEventLog(_context.CurrentSettings);
		}

		/// <summary>
		/// Initializes the specified type.
		/// </summary>
		/// <param name="type">The type.</param>
		public override void Initialize(Type type)
		{
			base.Initialize(type);

			// The checks run in order, so a type matching more than one is classed by the first.
			if (typeof(BaseCompiler).IsAssignableFrom(type))
				_processType = AgentProcessType.Compile;
			else if (typeof(BaseImport).IsAssignableFrom(type))
				_processType = AgentProcessType.Import;
			else if (typeof(IValidation).IsAssignableFrom(type))
				_processType = AgentProcessType.Validate;
		}

		/// <summary>
		/// Warns the specified format.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <param name="args">The arguments.</param>
		public virtual void Warn(string format, params object[] args)
		{
			ErrorType errorType = ErrorType.Warn;
			// For example, Warn("Missing", "a", "b") on a compiler logger gives the key
			// "Warn.Compile.Missing.2". Warn does not raise AddLogEvent.
			format = string.Format("{0}.{1}.{2}.{3}", errorType, _processType, format, args.Length);

			_eventLog.ProcessLog(this.GetEctdSubmission(), _processType, errorType, null, format, args);
		}

		/// <summary>
		/// Logs the specified format.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <param name="args">The arguments.</param>
		public virtual void Log(string format, params object[] args)
		{
			this.Log(null, format, args);
		}

		/// <summary>
		/// Logs the specified exception.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <param name="format">The format.</param>
		/// <param name="args">The arguments.</param>
		public virtual void Log(Exception exception, string format, params object[] args)
		{
			// The exception message is appended as the last argument, so it is included in the
			// count in the key.
			ArrayList list = new ArrayList(args);

			if (exception != null)
				list.Add(exception.Message);

			// Uses the overload without a default, so names with no configured level are logged as
			// Error.
			ErrorType errorType = this.Levels.SelectSingleLevel(format);

			format = string.Format("{0}.{1}.{2}.{3}", errorType, _processType, format, list.Count);


			IProcessLog process = _eventLog.ProcessLog(this.GetEctdSubmission(), _processType, errorType, exception, format, list.ToArray());
			if (this.AddLogEvent != null && process != null)
			{
				AddLogEvent(this, process);
			}
		}

		/// <summary>
		/// Logs the specified level.
		/// </summary>
		/// <param name="level">The level.</param>
		/// <param name="logEntry">The log entry.</param>
		/// <param name="exception">The exception.</param>
		protected override void Log(int level, ILogEntry logEntry, Exception exception)
		{
			try
			{
				ErrorType errorType = this.Levels.SelectSingleLevel(logEntry.ResourceName, level);

				ArrayList items = new ArrayList();

				foreach (INameValueItem item in logEntry.Arguments)
					items.Add(string.Format("{0}:{1}", item.Name, item.Value).TrimStart(':'));

				// The loop walks the variable down the chain, so by the ProcessLog calls it is
				// null, and the exception reaches the event log only as these text items.
				while (exception != null)
				{
					items.Add(string.Format("Exception Message:'{0}'", exception.Message));
					items.Add(string.Format("Exception StackTrace:'{0}'", exception.StackTrace));
					items.Add(string.Format("Exception Type:'{0}'", exception.GetType().FullName));
					items.Add(string.Format("Exception Source:'{0}'", exception.Source));
					items.Add(string.Format("Exception HelpLink:'{0}'", exception.HelpLink));

					exception = exception.InnerException;
				}

				// The count in the key is capped at six, while all items are still passed. For
				// example, one argument plus one exception makes 1 + 5 = 6.
				string message = _processType == AgentProcessType.None ? logEntry.ResourceName
						: string.Format("{0}.{1}.{2}.{3}", errorType, _processType, logEntry.ResourceName, Math.Min(6, items.Count));

				IProcessLog process = null;
				// Entries with a LeafID use the ProcessLog overload that also takes the leaf.
				if (string.IsNullOrEmpty(logEntry.LeafID))
				{
					process = _eventLog.ProcessLog(this.GetEctdSubmission(), _processType, errorType, exception, message, items.ToArray());
				}
				else
				{
					process = _eventLog.ProcessLog(this.GetEctdSubmission(), _processType, errorType, exception, message, logEntry.LeafID, items.ToArray());
				}
				if (this.AddLogEvent != null && process != null)
				{
					AddLogEvent(this, process);
				}
			}
			catch (Exception e)
			{
				// Any failure here is written to log4net as Fatal and not rethrown; this is also
				// where the lazy LogMessages is first resolved.
				_log.Fatal(LogMessages.Value.LogFailed, e);
			}
		}

		/// <summary>
		/// The lock makes concurrent callers share a single load. The collection is taken from the
		/// current submission's regional schema when that submission is an IXmlSubmission.
		/// Otherwise it comes from the submission's Schemas if it has a Handle, or else from
		/// GetSchemas using the XML submission's ICH and regional templates. Any exception,
		/// including a missing submission, leaves an empty collection that is never reloaded, so
		/// every lookup falls back to defaults.
		/// </summary>
		private ILogLevelCollection Levels
		{
			get
			{
				lock (lockObject)
				{
					if (_levels == null)
					{
						try
						{
							ISubmissionBase submission = this.GetEctdSubmission();

							IXmlSubmission xmlSubmission = _context.CurrentSubmission as IXmlSubmission;
							if (xmlSubmission != null)
							{
								_levels = xmlSubmission.Documents.Regional.Schema.LogLevels;
							}
							else
							{
								xmlSubmission = this.GetXmlSubmission();
								ISchemas schemas = submission?.Handle != null
									? submission.Schemas
									: GetSchemas(xmlSubmission.Handle.IchNodeGroup.Template, xmlSubmission.Handle.RegionalNodeGroup.Template);

								_levels = schemas.Regional.LogLevels;
							}
						}
						catch (Exception e)
						{
							_log.Error("failed to load levels", e);
							_levels = new LogLevelCollection(new VELTATIA.TRS.Common.Configuration.Base.eCTD.LogLevel[] { });
						}
					}

					return _levels;
				}
			}
		}

		/// <summary>
		/// Gets the ectd submission.
		/// </summary>
		public ISubmissionBase GetEctdSubmission()
		{
			// Returns the current submission when it is a SubmissionBase, otherwise its
			// AuxiliarySubmission; returns null when there is no current submission.
			ISubmissionBase handle = _context.CurrentSubmission;
			if (handle == null)
			{
				return null;
			}

			ISubmissionBase submission = handle as SubmissionBase;
			if (submission == null)
				submission = handle.AuxiliarySubmission;

			return submission;
		}

		/// <summary>
		/// Gets the xml submission.
		/// </summary>
		public IXmlSubmission GetXmlSubmission()
		{
			ISubmissionBase handle = _context.CurrentSubmission;
			if (handle == null)
			{
				return null;
			}
			IXmlSubmission submission = handle as IXmlSubmission;
			if (submission == null)
				submission = (IXmlSubmission)handle.AuxiliarySubmission;

			return submission;
		}
	}
}
