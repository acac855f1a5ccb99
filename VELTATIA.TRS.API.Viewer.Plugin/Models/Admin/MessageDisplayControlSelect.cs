namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Admin
{
    /// <summary>
    /// No is zero and so the default value.
    /// </summary>
    public enum MessageDisplayControlSelect
    {
        /// <summary>
        /// No
        /// </summary>
        No,

        /// <summary>
        /// Yes
        /// </summary>
        Yes,
        /// <summary>
        /// User select
        /// </summary>
        UserSelect
    }
}
