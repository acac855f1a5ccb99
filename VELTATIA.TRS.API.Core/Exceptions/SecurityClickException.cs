/*
 * Exception named for a security click, with an optional message.
 */
using System;

namespace VELTATIA.TRS.API.Core.Exceptions
{
    public class SecurityClickException : Exception
    {
        public SecurityClickException() : base()
        {
        }

        /// <summary>
        /// Passes the message straight to Exception.
        /// </summary>
        public SecurityClickException(string message) : base(message)
        {
        }
    }
}
