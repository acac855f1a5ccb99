namespace VELTATIA.TRS.API.Viewer.Plugin.Models.CorrrespondenceSetting
{
    /// <summary>
    /// A regular (DMS folder) correspondence setting: the folder name correspondences are found under.
    /// </summary>
    public class RegularCorresModel
    {
        public string FolderName { get; set; }
    }
}
