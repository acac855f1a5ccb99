/*
 * Builds an IValidatorLogger around a given logger object. System wraps it as an ILogger in
 * SystemLogger; any other value passes it as a log4net ILog to the injected Log4NetLogger factory.
 */
using System;
using Unity;
using VELTATIA.TRS.eCTD.Core.Interface;
using log4net;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.eCTD.Core.Base
{
	public class LoggerFactory
	{
		public enum LoggerType
		{
			Log4Net,
			System
		}

		/// <!--deps GetLog4NetLogger-->
		[Dependency]
		public Func<ILog, Log4NetLogger> GetLog4NetLogger { get; set; }

		public IValidatorLogger CreateInstance(LoggerType loggerType, object logger)
		{
			switch (loggerType)
			{
				case LoggerType.System:
					return new SystemLogger(logger as ILogger);

				case LoggerType.Log4Net:
				default:
					// An object that is not an ILog becomes null, and the resulting Log4NetLogger
					// then logs nothing.
					return this.GetLog4NetLogger(logger as ILog);
			}
		}
	}
}
