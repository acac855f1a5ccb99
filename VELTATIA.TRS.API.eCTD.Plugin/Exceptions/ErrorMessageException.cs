/*
 * Wraps an API ErrorMessage object in an exception so that it can be thrown; base() leaves Message
 * at its default text.
 */
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Exceptions
{
    public class ErrorMessageException : Exception
    {
        public API.Core.Models.ErrorMessage ErrorMessage { get; }

        public ErrorMessageException(API.Core.Models.ErrorMessage errorMessage)
            : base()
        {
            ErrorMessage = errorMessage;
        }
    }
}
