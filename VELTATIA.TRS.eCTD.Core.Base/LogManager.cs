using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using System.Collections;
using System.Data;
using System.Resources;
using System.Reflection;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;
using System;

namespace VELTATIA.TRS.eCTD.Core.Base
{
	/// <summary>
	/// Hands out per-type loggers and loads the localized log message resources.
	/// </summary>
	public class LogManager : ILogManager
	{
		private ResourceManager _logResourceManager = null;

		/// <!--deps GetLoggerInject-->
		[Dependency]
		public Func<IContext, ILogger> GetLoggerInject { get; set; }
		#region Private Members

		private readonly IContext _context = null;
		/// <summary>
		/// Synchronized Hashtable keyed by Type, holding WeakReferences so unused loggers can be
		/// collected and rebuilt on demand.
		/// </summary>
		private readonly Hashtable _loggers = Hashtable.Synchronized(new Hashtable());

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="LogManager"/> class.
		/// </summary>
		/// <param name="context">The context.</param>
		public LogManager(IContext context)
		{
			_context = context;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LogManager"/> class.
		/// </summary>
		[InjectionConstructor]
		public LogManager()
		{
		}

		/// <summary>
		/// Gets the logger.
		/// </summary>
		/// <param name="type">The type.</param>
		public virtual ITrsLogger GetLogger(Type type)
		{
			// Under the parameterless injection constructor, _context stays null and is passed
			// as-is to GetLoggerInject.
			WeakReference weak = (WeakReference)_loggers[type];
			ITrsLogger trsLogger = weak == null ? null : (ITrsLogger)weak.Target;

			if (trsLogger == null)
			{
				trsLogger = this.GetLoggerInject(_context);
				((Logger)trsLogger).Initialize(type);
				// A collected logger reuses its existing WeakReference slot rather than adding a
				// new entry.
				if (weak == null)
					_loggers[type] = new WeakReference(trsLogger);
				else
					weak.Target = trsLogger;
			}

			return trsLogger;
		}

		/// <summary>Gets the log resource manager.</summary>
		/// <value>The log resource manager.</value>
		public ResourceManager LogResourceManager
		{
			get
			{

				//Following code is redefined to load Resources From eCTDXPress
				if (_logResourceManager == null)
				{
					// Assembly.Load throws if the assembly is missing, so the null check below
					// does not cover that case.
					Assembly assembly = Assembly.Load("VELTATIA.TRS.Common.Win.Resource");
					if (assembly != null)
					{
						_logResourceManager = new ResourceManager("VELTATIA.TRS.Common.Win.Resource.eCTDXPressLogMessage", assembly);
					}
				}


				return _logResourceManager;
			}
		}

		/// <summary>
		/// Gets the log description.
		/// </summary>
		/// <param name="entry">The entry.</param>
		public string GetLogDescription(IJobLogEntry entry)
		{
			if (entry == null)
				throw new ArgumentNullException("entry");

			// Entries with no format use the text after the first " : " in ToString().
			if (StringHelper.IsNullOrEmpty(entry.Format, true))
			{
				string result = entry.ToString();

				int index = result.IndexOf(" : ");
				if (index > -1)
					result = result.Substring(index + " : ".Length);

				return result;
			}

			string message = null;

			try
			{
				message = string.Format(
					LogResourceManager.GetString(entry.Format),
					entry.Arguments);
			}
			catch { }

			if (!StringHelper.IsNullOrEmpty(message, true))
			{
				// Text from the first "\r\n[]" onward is cut off.
				int index = message.IndexOf("\r\n[]");
				if (index >= 0)
					message = message.Substring(0, index);

				return message;
			}

			// Last resort: the raw format followed by ", arg" for each argument that is not blank.
			message = entry.Format;

			foreach (object arg in entry.Arguments)
			{
				String temp = Convert.ToString(arg);
				if (!StringHelper.IsNullOrEmpty(temp, true))
					message += String.Format(", {0}", temp);
			}

			return message;
		}
	}
}
