namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Import placeholder template message type
    /// </summary>
    public enum ImportPlaceholderTemplateMessageType
    {
        /// <summary>
        /// Success
        /// </summary>
        Success = 0,
        /// <summary>
        /// Error
        /// </summary>
        Error = 1,
        /// <summary>
        /// Warning
        /// </summary>
        Warning = 2,
        /// <summary>
        /// Info
        /// </summary>
        Info = 3
    }
}
