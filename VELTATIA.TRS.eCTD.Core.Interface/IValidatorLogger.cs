/*
 * Takes a log entry together with an exception in one call, so both arrive through a single sink.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface IValidatorLogger
    {
        void Log(ILogEntry entry, Exception exception);
    }
}
