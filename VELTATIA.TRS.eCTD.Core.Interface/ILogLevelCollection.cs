/*
 * Declares lookup of an ErrorType level by resource name, with an overload that also takes an int
 * default level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface ILogLevelCollection
    {
        ErrorType SelectSingleLevel(string resource);
        ErrorType SelectSingleLevel(string resource, int defaultLevel);
    }
}
