namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// The FirstDoc category, region version and region type whose metadata values are mapped.
    /// </summary>
    public class FirstDocMapping
    {
        public string FdrdCategory { get; set; }
        public string FdrdRegionVersion { get; set; }
        public string FdrdRegionType { get; set; }
    }
}
