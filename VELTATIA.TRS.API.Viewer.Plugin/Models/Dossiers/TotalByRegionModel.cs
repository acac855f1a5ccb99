namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    /// <summary>
    /// Total by region: horizontal panel
    /// </summary>
    public class TotalByRegionModel
    {
        /// <summary>
        /// Title
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Field
        /// </summary>
        public string Field { get; set; }
    }
}
