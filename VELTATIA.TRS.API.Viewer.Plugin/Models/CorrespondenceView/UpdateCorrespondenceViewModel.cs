namespace VELTATIA.TRS.API.Viewer.Plugin.Models.CorrespondenceView
{
    /// <summary>
    /// Whether the dossier's correspondence flag changed and what it is now.
    /// </summary>
    public class UpdateCorrespondenceViewModel
    {
        public bool IsUpdated { get; set; }
        public bool hasCorrespondence { get; set; }
    }
}
