namespace VELTATIA.TRS.API.Viewer.Plugin.Models.DossierManagement
{
    /// <summary>
    /// Whether an update of a repository's dossiers (marking them inactive) went through.
    /// </summary>
    public class DossierUpdateResult
    {
        public bool Success { get; set; }
    }
}
