/*
 * Holds one run of a discovery or caching job as plain settable properties, marked Serializable so
 * runtime serializers copy it whole. Start and end times appear both as nullable dates and as
 * text, and nothing here keeps the two in step.
 */
using System;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.Viewer.JobView.Entity
{
    /// <summary>One run of a discovery or caching job over a repository or dossier.</summary>
    [Serializable]
    public class CachingJob
    {
        public long Id { get; set; }

        public long JobId { get; set; }

        public DateTime? StartDateTime { get; set; }

        public DateTime? EndDateTime { get; set; }

        public string StartDateTimeString { get; set; }

        public string EndDateTimeString { get; set; }

        public JobStatus StatusFlag { get; set; }

        /// <summary>
        /// JobType has many aliases sharing one number, so printing a stored 2 may give FileSystem,
        /// DiscoveryFS or another alias.
        /// </summary>
        public JobType JobType { get; set; }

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

        public bool isManual { get; set; }
    }
}
