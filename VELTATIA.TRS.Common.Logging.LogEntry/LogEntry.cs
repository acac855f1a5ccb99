/*
 * Holds one log message as a resource name and value, an ordered list of name/value arguments and
 * an optional leaf ID. Constructors that take a LogMessage copy its Name and Description into the
 * resource name and value. Arguments can be given at construction or added later. ToString puts
 * the name and value on the first line, followed by one line per argument.
 */
using System.Collections.Generic;
using System.Text;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Interface;

namespace VELTATIA.TRS.Common.Logging.LogEntry
{
    public class LogEntry : ILogEntry
    {
        private List<INameValueItem> _arguments = null;

        public LogEntry(string resourceName, string resourceValue)
        {
            ResourceName = resourceName;
            ResourceValue = resourceValue;
            _arguments = new List<INameValueItem>();
        }

        public LogEntry(LogMessage resourceLog) : this(resourceLog.Name, resourceLog.Description)
        {
        }

        public LogEntry(string resourceName, string resourceValue, INameValueItem[] arguments) : this(resourceName, resourceValue)
        {
            // A null or empty array leaves the argument list empty instead of handing null to
            // AddRange.
            if (arguments == null || arguments.Length < 1)
            {

            }
            else
                _arguments.AddRange(arguments);
        }

        public LogEntry(LogMessage resourceLog, string leafID) : this(resourceLog.Name, resourceLog.Description)
        {
            // Only this constructor sets LeafID; entries built any other way have a null leaf ID.
            this.LeafID = leafID;
        }

        #region ILogEntry 成员

        public string ResourceName { get; private set; }

        public virtual string ResourceValue { get; private set; }

        public IEnumerable<INameValueItem> Arguments { get { return this._arguments; } }

        public string LeafID { get; private set; }

        #endregion

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            // For example, name "Save" with value "Saved" and one argument ("Id", "7") renders as
            // "Save(Saved)\n" followed by "Id: 7\n".
            stringBuilder.AppendFormat("{0}({1})\n", ResourceName, ResourceValue);

            foreach (NameValueItem argument in Arguments)
            {
                stringBuilder.AppendFormat("{0}: {1}\n", argument.Name, argument.Value);
            }

            return stringBuilder.ToString();
        }

        public void AddArgument(string name, string value)
        {
            _arguments.Add(new NameValueItem(name, value));
        }

        public void AddArguments(params INameValueItem[] arguments)
        {
            this._arguments.AddRange(arguments);
        }
    }
}
