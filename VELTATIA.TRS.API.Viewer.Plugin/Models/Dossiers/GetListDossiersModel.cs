namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    /// <summary>
    /// Sample input model based on the OpenAPI specifications. Value are set to Pascal casing but .Net framework 
    /// will put all values in Camel casing. Note also the parameter names in the action in the controller - these
    /// are in Pascal casing.
    /// </summary>
    public class GetListDossiersModel
    {
        /// <summary>
        /// Dossier Name
        /// </summary>
        public string DossierName { get; set; }

        /// <summary>
        /// RepositoryKey
        /// </summary>
        public long RepositoryKey { get; set; }
    }
}
