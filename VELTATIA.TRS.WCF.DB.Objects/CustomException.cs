using System;

namespace VELTATIA.TRS.WCF.DB.Objects
{
    /// <summary>
    /// This is a helper class that will support custom exceptions
    /// </summary>
    public class CustomException : Exception
    {
        /// <summary>
        /// Carries only a message, with no inner exception or extra fields.
        /// </summary>
        public CustomException(string message) :
            base(message)
        { }
    }
}
