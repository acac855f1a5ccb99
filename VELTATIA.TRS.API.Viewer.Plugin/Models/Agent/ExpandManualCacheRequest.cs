namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Agent
{
    /// <summary>
    /// The node of the manual cache tree to expand.
    /// </summary>
    public class ExpandManualCacheRequest
    {
        public ManualDiscoverNode ExpandNode { get; set; }
        public ManualDiscoverRespository Respository { get; set; }
    }
}
