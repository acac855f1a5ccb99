namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// A link, bookmark or open-file action of a leaf, as the auto lifecycle lists them; page numbers are one-based text, N/A where none.
    /// </summary>
    public class ALCVirtualLinksBookmarks
    {
        public string Type { get; set; }
        public string Text { get; set; }
        public string SourcePage { get; set; }
        public string ActionType { get; set; }
        public string DestPage { get; set; }
        public string NamedDest { get; set; }
    }
}
