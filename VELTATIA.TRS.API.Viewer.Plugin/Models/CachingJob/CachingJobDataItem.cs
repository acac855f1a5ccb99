using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.CachingJob
{
    /// <summary>
    /// A caching job as the job list shows it.
    /// </summary>
    public class CachingJobDataItem
    {
        public long Id { get; set; }
        public JobType JobType { get; set; }
        public JobStatus StatusFlag { get; set; }
        public string StartDateTime { get; set; }
        public string EndDateTime { get; set; }
        public string UpdatingBy { get; set; }
        public string FolderName { get; set; }
        public ApplicationType DossierType { get; set; }
        public string Region { get; set; }
        public int RepositoryKey { get; set; }
        public bool IsArchivedRepository { get; set; }
        public string RepositoryName { get; set; }
        public string RepositoryPath { get; set; }
        public string RepositoryType { get; set; }
        public int NumberLogRecords { get; set; }
        public bool IsManual { get; set; }
    }
}
