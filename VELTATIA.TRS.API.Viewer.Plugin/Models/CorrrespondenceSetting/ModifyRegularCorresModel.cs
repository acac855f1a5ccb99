namespace VELTATIA.TRS.API.Viewer.Plugin.Models.CorrrespondenceSetting
{
    /// <summary>
    /// The setting as it was (to find it) and as it becomes.
    /// </summary>
    public class ModifyRegularCorresModel
    {
        public RegularCorresModel OldCorres { get; set; }
        public RegularCorresModel NewCorres { get; set; }
    }
}
