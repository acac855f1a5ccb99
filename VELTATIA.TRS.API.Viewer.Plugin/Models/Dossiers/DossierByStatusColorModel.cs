namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    /// <summary>
    /// Dossier by status color config
    /// </summary>
    public class DossierByStatusColorModel
    {
        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Color
        /// </summary>
        public string Color { get; set; }
    }
}
