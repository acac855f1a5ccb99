namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Admin
{
    /// <summary>
    /// Expand Result
    /// </summary>
    public enum ExpandResult
    {
        /// <summary>
        /// Error
        /// </summary>
        ERROR,

        /// <summary>
        /// Empty
        /// </summary>
        EMPTY,

        /// <summary>
        /// Folder
        /// </summary>
        FOLDER,

        /// <summary>
        /// Dossier
        /// </summary>
        DOSSIER
    }
}
