namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// Display alias of a DMS volume, per driver.
    /// </summary>
    public class VolumeAliasModel
    {
        public string Driver { get; set; }
        public string Volume { get; set; }
        public string Alias { get; set; }
    }
}
