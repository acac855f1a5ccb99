/*
 * Writes validation log entries to a log4net logger at Error level. The message text comes from a
 * resource string looked up by the entry's resource name and argument count. Entry arguments
 * become "Name:Value" strings, and each exception in the inner-exception chain adds five more. The
 * first six of these fill the resource string's placeholders. The resource manager comes from the
 * injected GetLogManager factory, which must be set before Log gets a non-null entry. If building
 * the text fails, the message is null, but log4net still receives the exception.
 */
using System;
using System.Collections;
using System.Resources;
using log4net;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Compile;
using VELTATIA.TRS.eCTD.Core.Base.Import;
using Unity;

namespace VELTATIA.TRS.eCTD.Core.Base
{
	public class Log4NetLogger : IValidatorLogger
	{
		private readonly ILog _logger;

		/// <!--deps GetLogManager-->
		[Dependency]
		public Func<ILogManager> GetLogManager { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Log4NetLogger"/> class.
		/// </summary>
		/// <param name="logger">The logger.</param>
		public Log4NetLogger(ILog logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// Logs the specified entry.
		/// </summary>
		/// <param name="entry">The entry.</param>
		/// <param name="exception">The exception.</param>
		public void Log(ILogEntry entry, Exception exception)
		{
			// A null logger makes Log do nothing.
			if (_logger != null)
			{
				string message = null;

				try
				{
					message = this.GetMessage(entry, exception);
				}
				catch
				{
					message = "Validation Failed.";
				}

				_logger.Error(message, exception);
			}
		}

		private string GetMessage(ILogEntry entry, Exception exception)
		{
			// A null entry gives a null message, and the exception is still logged.
			if (entry == null) return null;

			try
			{
				ArrayList items = new ArrayList();

				foreach (INameValueItem item in entry.Arguments)
				{
					items.Add(string.Format("{0}:{1}", item.Name, item.Value));
				}

				while (exception != null)
				{
					items.Add(string.Format("Exception Message:'{0}'", exception.Message));
					items.Add(string.Format("Exception StackTrace:'{0}'", exception.StackTrace));
					items.Add(string.Format("Exception Type:'{0}'", exception.GetType().FullName));
					items.Add(string.Format("Exception Source:'{0}'", exception.Source));
					items.Add(string.Format("Exception HelpLink:'{0}'", exception.HelpLink));

					exception = exception.InnerException;
				}

				// Only six placeholders are filled. For example, two arguments plus one exception
				// give 2 + 5 = 7 items, so count is 6, the key is
				// "Error.Validate.<ResourceName>.6", and the HelpLink item is dropped.
				int count = Math.Min(6, items.Count);
				string format = string.Format("{0}.{1}.{2}.{3}",
					"Error",
					"Validate",
					entry.ResourceName,
					count);

				ResourceManager resource = this.GetLogManager().LogResourceManager;
				// An unknown key makes GetString return null, and string.Format then throws; the
				// catch turns that into a null message.
				string message = resource.GetString(format);

				string[] result = new string[count];
				items.CopyTo(0, result, 0, count);

				return string.Format(message, result);
			}
			catch
			{
				return null;
			}
		}
	}
}
