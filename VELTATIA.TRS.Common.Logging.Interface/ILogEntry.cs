using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Logging.Interface
{
    public interface ILogEntry
    {
        string ResourceName { get; }

        string ResourceValue { get; }

        IEnumerable<INameValueItem> Arguments { get; }

        string LeafID { get; }

        void AddArgument(string name, string value);

        void AddArguments(params INameValueItem[] arguments);
    }
}
