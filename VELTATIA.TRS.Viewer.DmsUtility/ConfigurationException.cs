using System;
namespace VELTATIA.TRS.Viewer.DmsUtility
{
    /// <summary>
    /// The exceptions as viewer Configuration fails
    /// </summary>
    public class ConfigurationException : Exception
    {
        /// <summary>
        /// Raised when viewer configuration cannot be applied.
        /// </summary>
        public ConfigurationException() : base() { }
        public ConfigurationException(string message) : base(message) { }
    }
}
