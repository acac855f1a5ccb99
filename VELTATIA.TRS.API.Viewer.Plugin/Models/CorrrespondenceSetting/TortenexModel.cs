namespace VELTATIA.TRS.API.Viewer.Plugin.Models.CorrrespondenceSetting
{
    /// <summary>
    /// A Tortenex Vault volume to choose for a Tortenex correspondence setting.
    /// </summary>
    public class TortenexModel
    {
        public string Name { get; set; }
        public string RootFolderPath { get; set; }
    }
}
