namespace VELTATIA.TRS.ISM.Report.Interface.Models
{
    /// <summary>
    /// Maps a data column name (ResName) to the resource key of its localized title (ResKey).
    /// </summary>
    public class ResourceKey
    {
        public string ResName { get; set; }

        public string ResKey { get; set; }
    }
}
