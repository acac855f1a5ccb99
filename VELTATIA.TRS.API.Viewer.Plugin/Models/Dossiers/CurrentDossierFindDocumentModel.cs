namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    /// <summary>
    /// Model to get the request of CurrentDossierFindDocumentModel
    /// </summary>
    public class CurrentDossierFindDocumentModel
    {
        /// <summary>
        /// Repository KEY
        /// </summary>
        public long RepositoryKey { get; set; }

        /// <summary>
        /// Dossier KEY
        /// </summary>
        public long DossierKey { get; set; }
    }
}
