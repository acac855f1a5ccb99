namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Agent
{
    /// <summary>
    /// The node of the manual cache tree to read as a dossier.
    /// </summary>
    public class GetManualCacheDossierRequest
    {
        public ManualDiscoverNode ExpandNode { get; set; }
        public ManualDiscoverRespository Respository { get; set; }
    }
}
