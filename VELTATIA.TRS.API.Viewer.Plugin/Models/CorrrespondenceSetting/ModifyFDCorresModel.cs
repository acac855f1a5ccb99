namespace VELTATIA.TRS.API.Viewer.Plugin.Models.CorrrespondenceSetting
{
    /// <summary>
    /// The FirstDoc setting as it was (to find it) and as it becomes.
    /// </summary>
    public class ModifyFDCorresModel
    {
        public FirstDocCorresModel OldCorres { get; set; }
        public FirstDocCorresModel NewCorres { get; set; }
    }
}
