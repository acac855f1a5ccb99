namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    /// <summary>
    /// Dossier by status data
    /// </summary>
    public class DossierByStatusReportModel
    {
        /// <summary>
        /// Status name
        /// </summary>
        public string StatusName { get; set; }
        /// <summary>
        /// Total of dossier
        /// </summary>
        public long TotalDossier { get; set; }
    }
}
