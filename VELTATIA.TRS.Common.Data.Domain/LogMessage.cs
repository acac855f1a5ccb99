/*
 * Name and description pair for a log entry, set once by a constructor behind private setters; the
 * one-argument constructor uses an empty description. ToString renders new LogMessage("x") as
 * Name: 'x', Description: '', and a null value prints as nothing between the quotes.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Domain
{
    public class LogMessage
    {
        public string Description { get; private set; }

        public string Name { get; private set; }

        public LogMessage(string name)
            : this(name, string.Empty)
        {
        }

        public LogMessage(string name, string description)
        {
            this.Name = name;
            this.Description = description;
        }

        /// <summary>
        /// Generate String result
        /// </summary>
        public override string ToString()
        {
            return string.Format("Name: '{0}', Description: '{1}'", this.Name, this.Description);
        }
    }
}
