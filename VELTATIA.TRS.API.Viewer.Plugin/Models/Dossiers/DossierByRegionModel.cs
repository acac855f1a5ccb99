namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    /// <summary>
    /// Dossier by region data
    /// </summary>
    public class DossierByRegionModel
    {
        /// <summary>
        /// Region
        /// </summary>
        public string Region { get; set; }
        /// <summary>
        /// Dossier name
        /// </summary>
        public string DossierName { get; set; }
        /// <summary>
        /// Dossier type
        /// </summary>
        public string DossierType { get; set; }
        /// <summary>
        /// Sequence number
        /// </summary>
        public int SequenceNumber { get; set; }
        /// <summary>
        /// Repository name
        /// </summary>
        public string RepositoryName { get; set; }
        /// <summary>
        /// Dossier status
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Dossier url
        /// </summary>
        public string URL { get; set; }
    }
}
