/*
 * Maps a log resource name to an ErrorType using configured log levels. Each level pairs a name
 * with a level string, which is parsed case-insensitively into ErrorType. The first entry whose
 * name matches wins. With no match, the obsolete overload returns Error, and the newer overload
 * converts its integer default through the LogLevel constants.
 */
using System;
using System.Configuration;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using ConfigLogLevel = VELTATIA.TRS.Common.Configuration.Base.eCTD.LogLevel;

namespace VELTATIA.TRS.eCTD.Core.Base
{
    public class LogLevelCollection : ILogLevelCollection
    {
        #region Private Members
        private readonly ILogLevel[] _logLevels = null;
        private readonly LogLevel _level = new LogLevel();
        #endregion

        public LogLevelCollection(ILogLevel[] logLevels)
        {
            _logLevels = logLevels;
        }

        [Obsolete]
        public virtual ErrorType SelectSingleLevel(string resource)
        {

            // Each element is cast to the configuration LogLevel type, so any other ILogLevel
            // implementation throws InvalidCastException here.
            foreach (ConfigLogLevel level in _logLevels)
            {
                if (StringHelper.Equals(resource, level.Name, true, true, true))
                    return (ErrorType)Enum.Parse(typeof(ErrorType), level.Level, true);
            }

            return ErrorType.Error;
        }

        public virtual ErrorType SelectSingleLevel(string resource, int defaultLevel)
        {
            // A Success default skips the configured names, so success entries are never
            // reclassified by configuration.
            if (!(defaultLevel == _level.Success))
            {
                foreach (ConfigLogLevel level in _logLevels)
                {
                    if (StringHelper.Equals(resource, level.Name, true, true, true))
                        return (ErrorType)Enum.Parse(typeof(ErrorType), level.Level, true);
                }
            }

            // Used only when no configured name matched. For example, a Warn default gives
            // ErrorType.Warn, and an integer equal to none of the constants falls through to None.
            if (defaultLevel == _level.Fatal ||
                defaultLevel == _level.Error)
                return ErrorType.Error;

            if (defaultLevel == _level.Warn)
                return ErrorType.Warn;

            if (defaultLevel == _level.Success)
                return ErrorType.Success;

			return ErrorType.None;
		}
	}
}
