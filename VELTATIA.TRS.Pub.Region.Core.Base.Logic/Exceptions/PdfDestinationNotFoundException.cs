/*
 * Distinct exception type for catching by name; it passes a message and a MessageSeverity to
 * PubException.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Exceptions
{
    public class PdfDestinationNotFoundException : PubException
    {
        public PdfDestinationNotFoundException(string message, MessageSeverity severity) : base(message, severity)
        {
        }
    }

}
