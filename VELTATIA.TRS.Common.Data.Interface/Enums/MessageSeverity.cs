/*
 * Severity levels; Error is 0, so an unset severity reads as Error, and Error and ERROR are
 * separate values, 0 and 11.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum MessageSeverity
    {
        Error,
        Info,
        Warning,
        Debug,
        Information,
        Verbose,
        Detailed,
        Informational,
        Critical,
        Fatal,
        Severe,
        ERROR,
        WARN,
        DEBUG,
        INFORMATIONAL,
        Status,
        Warn,
        None,
        Results,
        Success
    }
}
