using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using System;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    /// <summary>
    /// This interface defines logging functionality for post-publishing processes. It should be used by such processes when 
    /// logging is desired.
    /// 
    /// Use 'writeInfo' for most log entries.
    /// Use 'writeWarning' when publishing succeeds, but there is an issue
    /// Use 'writeError' when an error preventing successful publishing occurs
    /// </summary>
    public interface IPublishProcessLogger
    {
        /// <summary>
        /// Write an informational log entry
        /// </summary>
        /// <param name="message">The info message</param>
        /// <param name="writeTaskLog">Whether to also write this info to the task log</param>
        void WriteInfo(String message, Boolean writeTaskLog);
        /// <summary>
        /// Write an informational log entry
        /// </summary>
        /// <param name="message">The info message</param>
        /// <param name="ex">Exception</param>
        /// <param name="writeTaskLog">Whether to also write this info to the task log</param>
        void WriteInfo(String message, Exception ex, Boolean writeTaskLog);

        /// <summary>
        /// Write a warning
        /// </summary>
        /// <param name="message">The warning message</param>
        /// <param name="writeTaskLog">Whether to also write this warning to the task log</param>
        void WriteWarning(String message, Boolean writeTaskLog);
        /// <summary>
        /// Write a warning
        /// </summary>
        /// <param name="message">The warning message</param>
        /// <param name="ex">Exception</param>
        /// <param name="writeTaskLog">Whether to also write this warning to the task log</param>
        void WriteWarning(String message, Exception ex, Boolean writeTaskLog);

        /// <summary>
        /// Write an error
        /// </summary>
        /// <param name="message">The error message</param>
        /// <param name="writeTaskLog">Whether to also write this error to the task log</param>
        void WriteError(String message, Boolean writeTaskLog);
        /// <summary>
        /// Write an error
        /// </summary>
        /// <param name="message">The error message</param>
        /// <param name="ex">Exception</param>
        /// <param name="writeTaskLog">Whether to also write this error to the task log</param>
        void WriteError(String message, Exception ex, Boolean writeTaskLog);
    }
}
