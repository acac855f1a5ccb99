namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Placeholder Delete All Message Type
    /// </summary>
    public enum PlaceholderDeleteAllMessageType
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
