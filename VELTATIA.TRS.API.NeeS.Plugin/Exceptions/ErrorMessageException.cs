/*
 * Exception that carries an ErrorMessage payload; no message is passed to the base Exception, so
 * Message keeps its default text.
 */
using VELTATIA.TRS.API.Core.Models;
using System;

namespace VELTATIA.TRS.API.NeeS.Plugin.Exceptions
{
    public class ErrorMessageException : Exception
    {
        public ErrorMessage ErrorMessage { get; }

        public ErrorMessageException(ErrorMessage errorMessage)
        {
            ErrorMessage = errorMessage;
        }
    }
}
