using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Logging.Interface
{
    public interface IJobLogEntry
    {
        string Format { get; }

        IEnumerable<string> Arguments { get; }
    }
}
