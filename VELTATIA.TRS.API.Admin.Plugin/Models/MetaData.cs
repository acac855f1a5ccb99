namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// One value of a metadata list: its key, the metadata name and value, whether it is hidden
    /// from pick lists, and its deleted flag as stored.
    /// </summary>
    public class MetaData
    {
        public long Id { get; set; }
        public string MetadataName { get; set; }
        public string MetadataValue { get; set; }
        public bool IsHidden { get; set; }
        public int? IsDeleted { get; set; }
    }
}
