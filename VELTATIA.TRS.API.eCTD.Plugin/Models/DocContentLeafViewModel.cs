namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// The document content leaf of a study for a source leaf, with its file tag and site.
    /// </summary>
    public class DocContentLeafViewModel
    {
        public long ID { get; set; }
        public string FileTag { get; set; }
        public string SiteId { get; set; }
    }
}
