namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// A value of a descriptive metadata list (a name with its description) as the client sees it.
    /// </summary>
    public class DescriptiveObject
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string OldType { get; set; }
        public string Version { get; set; }
    }
}
