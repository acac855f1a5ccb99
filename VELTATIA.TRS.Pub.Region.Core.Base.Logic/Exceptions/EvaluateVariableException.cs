/*
 * Separate exception type that only forwards a message and a MessageSeverity to PubException.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Exceptions
{
    public class EvaluateVariableException : PubException
    {
        public EvaluateVariableException(string message, MessageSeverity severity) : base(message, severity)
        {
        }
    }
}
