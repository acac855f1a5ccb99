/*
 * Exception signalling a failed logon, with an optional message.
 */
using System;

namespace VELTATIA.TRS.API.Core.Exceptions
{
    public class LogonFailedException : Exception
    {
        public LogonFailedException() : base()
        {
        }

        /// <summary>
        /// Passes the message straight to Exception.
        /// </summary>
        public LogonFailedException(string message) : base(message)
        {
        }
    }
}
