namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    /// <summary>
    /// One region and its dossier counts by type.
    /// </summary>
    public class RegionTypeWidget
    {
        /// <summary>
        /// Region name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Total of ECTD
        /// </summary>
        public long ECTD { get; set; }
        /// <summary>
        /// Total of ECTD4
        /// </summary>
        public long ECTD4 { get; set; }
        /// <summary>
        /// Toal of EAEU
        /// </summary>
        public long EAEU { get; set; }
        /// <summary>
        /// Toal of NonECTD
        /// </summary>
        public long NonECTD { get; set; }
    }
}
