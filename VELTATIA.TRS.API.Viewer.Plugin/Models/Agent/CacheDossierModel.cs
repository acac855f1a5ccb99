namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Agent
{
    /// <summary>
    /// A dossier to cache by hand; an empty submission caches every sequence.
    /// </summary>
    public class CacheDossierModel
    {
        public long dossierKey { get; set; }
        public string submission { get; set; }
    }
}
