/*
 * Base exception for this namespace that adds a public MessageSeverity field to the usual message.
 * Only the two-argument constructor sets severity; the other constructors leave it at the enum's
 * default value.
 */
using System;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Exceptions
{
    public class PubException : Exception
    {
        public MessageSeverity severity;

        public PubException() { }
        public PubException(string message)
            : base(message) { }
        public PubException(string message, MessageSeverity severity)
            : base(message)
        {
            this.severity = severity;
        }
    }
}
