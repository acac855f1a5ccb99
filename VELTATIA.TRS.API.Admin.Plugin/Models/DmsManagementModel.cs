namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// Request body of DMS management for one volume of a DMS: its alias (VolumeAlias before,
    /// NewVolumeAlias after; IsSameValue removes the alias), whether it is hidden, and for
    /// Documentum its Webtop address.
    /// </summary>
    public class DmsManagementModel
    {
        public string Dms { get; set; }
        public string Volume { get; set; }
        public string VolumeAlias { get; set; }
        public string NewVolumeAlias { get; set; }
        public bool IsSameValue { get; set; }
        public bool IsHidden { get; set; }
        public string WebtopUrl { get; set; }
    }
}
