namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// How the application explorer tree is to be rebuilt after a change: which submission and which folders it shows.
    /// </summary>
    public class ExplorerFilterModel
    {
        public long SubmissionId { get; set; }
        public bool ShowSelectedSequenceOnly { get; set; }
        public bool ShowCustomFolder { get; set; }
    }
}
