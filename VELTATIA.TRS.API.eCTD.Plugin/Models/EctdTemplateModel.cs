namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// An eCTD template a custom filter can be built on.
    /// </summary>
    public class EctdTemplateModel
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public string Type { get; set; }
        public string Version { get; set; }
    }
}
