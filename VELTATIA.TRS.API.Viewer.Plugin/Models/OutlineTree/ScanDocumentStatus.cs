namespace VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree
{
    /// <summary>
    /// Scan document status
    /// </summary>
    public enum ScanDocumentStatus
    {
        /// <summary>
        /// NotStarted is zero, so a new status reads as not started.
        /// </summary>
        NotStarted,
        Found,
        NotFound,
        Scaning
    }
}
