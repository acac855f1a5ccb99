namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Agent
{
    /// <summary>
    /// A DMS folder of the manual discovery tree.
    /// </summary>
    public class ManualDiscoverNode
    {
        public string Name { get; set; }
        public string Icon { get; set; }
        public string Path { get; set; }
    }
}
