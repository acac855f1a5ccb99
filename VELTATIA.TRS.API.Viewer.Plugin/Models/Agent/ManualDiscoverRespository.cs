namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Agent
{
    /// <summary>
    /// The archive repository a manual discovery or manual cache browses.
    /// </summary>
    public class ManualDiscoverRespository
    {
        public int Key { get; set; }
        public string ArchiveName { get; set; }
        public string ArchiveType { get; set; }
        public string ArchivePath { get; set; }
        public int SearchingLevel { get; set; }
        /// <summary>
        /// The repository holds dossiers without the folder hierarchy.
        /// </summary>
        public bool IsNonHeriachy { get; set; }
    }
}
