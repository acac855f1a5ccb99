/*
 * Passes each validator log entry and its exception to the injected logger at error level; an
 * instance built without a logger drops them.
 */
using System;

namespace VELTATIA.TRS.eCTD.Core.Base
{
	public class SystemLogger : Interface.IValidatorLogger
	{
		private readonly Interface.ILogger _logger;

		public SystemLogger(Interface.ILogger logger)
		{
			this._logger = logger;
		}

		public SystemLogger() { }

		public void Log(Common.Logging.Interface.ILogEntry entry, Exception exception)
		{
			if (null != this._logger)
			{
				this._logger.Error(entry, exception);
			}
		}
	}
}
