/*
 * One message text paired with its severity, accepted by several ILogWriter.Write overloads.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface ILogMessage
    {
        string Message { get; set; }

        MessageSeverity Severity { get; set; }
    }
}
