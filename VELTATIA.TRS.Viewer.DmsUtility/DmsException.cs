using System;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    /// <summary>
    /// The exceptions as operate Dms repository fails
    /// </summary>
    public class DmsException : Exception
    {
        /// <summary>
        /// Copies the inner exception's message and keeps the exception as InnerException. Passing
        /// null throws NullReferenceException here.
        /// </summary>
        public DmsException(Exception exception)
            : base(exception.Message, exception)
        { }
    }
}
