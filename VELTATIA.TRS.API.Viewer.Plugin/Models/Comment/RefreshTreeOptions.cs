namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Comment
{
    /// <summary>
    /// What the comment tree of a dossier shows. ToolTipFormat takes the sequence, the document,
    /// the author and the creation date ({0} to {3}).
    /// </summary>
    public class RefreshTreeOptions
    {
        public long DossierKey { get; set; }
        public string DossierType { get; set; }
        public bool IsCmttCurrentApp { get; set; }
        public bool IsShowClosedCmt { get; set; }
        public string ToolTipFormat { get; set; }
        /// <summary>
        /// The user's time zone the dates are shown in; none leaves them in server time.
        /// </summary>
        public string TimeZoneId { get; set; }
        public string SequenceNumber { get; set; }
        public TaskFilter Task { get; set; }
    }
}
