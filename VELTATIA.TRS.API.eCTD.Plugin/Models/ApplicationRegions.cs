namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// How many applications (dossiers) a region has in a widget.
    /// </summary>
    public class ApplicationRegions
    {
        public string RegionName { get; set; }
        public int Count { get; set; }
    }
}
