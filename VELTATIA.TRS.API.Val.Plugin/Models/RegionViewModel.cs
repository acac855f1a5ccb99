namespace VELTATIA.TRS.API.Val.Plugin.Models
{
    /// <summary>
    /// A supported region DTD: the display text ("EU 3.0.1"), its region and version, and the
    /// region's start sequence.
    /// </summary>
    public class RegionViewModel
    {
        public string Region { get; set; }
        public string StartSequence { get; set; }
        public string RegionName { get; set; }
        public string RegionDTDVersion { get; set; }
    }
}
