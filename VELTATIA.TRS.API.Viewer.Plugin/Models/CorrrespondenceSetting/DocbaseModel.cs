namespace VELTATIA.TRS.API.Viewer.Plugin.Models.CorrrespondenceSetting
{
    /// <summary>
    /// A Documentum volume (docbase) to choose for a FirstDoc correspondence setting.
    /// </summary>
    public class DocbaseModel
    {
        public string Name { get; set; }
        public string RootFolderPath { get; set; }
    }
}
