namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// A folder as the folder view shows it in the current submission, with its lock state.
    /// </summary>
    public class FolderViewModel
    {
        public long Id { get; set; }
        public long SubmissionKey { get; set; }
        public string TemplateNodeId { get; set; }
        public string Title { get; set; }
        public string FullTitle { get; set; }
        public string FolderPath { get; set; }
        public string Module { get; set; }
        public string FolderNodeStatus { get; set; }
        public LockSectionModel LockSection { get; set; }
    }
}
