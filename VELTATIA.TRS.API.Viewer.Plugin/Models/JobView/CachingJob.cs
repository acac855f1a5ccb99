using System;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.JobView
{
    /// <summary>
    /// Job list model
    /// </summary>
    public class CachingJob
    {
        /// <summary>Integration id. 
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Job Id
        /// </summary>
        public long JobId { get; set; }

        /// <summary>
        /// Job Start date Time
        /// </summary>
        public DateTime? StartDateTime { get; set; }

        /// <summary>
        /// Job End date time
        /// </summary>
        public DateTime? EndDateTime { get; set; }

        /// <summary>
        /// Flag indicating Job is In-Progress or Completed.
        /// </summary>
        public JobStatus StatusFlag { get; set; }

        /// <summary>
        /// Type of Job
        /// </summary>
        public JobType JobType { get; set; }

        /// <summary>
        /// Job Initiated By
        /// </summary>
        public string UpdatingBy { get; set; }

        /// <summary>
        /// Cached location
        /// </summary>
        public string FolderName { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="ApplicationType"/>.
        /// </summary>
        public ApplicationType DossierType { get; set; }

        /// <summary>
        /// Gets or sets the RepositoryKey for updating contentpath of user.
        /// </summary>
        public int RepositoryKey { get; set; }

        /// <summary>
        /// Gets or sets the ArchivedRepository for updating contentpath of user.
        /// </summary>
        public bool IsArchivedRepository { get; set; }

        /// <summary>
        /// Gets or sets the ArchivedRepository Name
        /// </summary>
        public string RepositoryName { get; set; }

        /// <summary>
        /// Gets or sets the ArchivedRepository Path
        /// </summary>
        public string RepositoryPath { get; set; }

        /// <summary>
        /// Gets or sets the ArchivedRepository Type
        /// </summary>
        public string RepositoryType { get; set; }

        /// <summary>
        /// Number of log records
        /// </summary>
        public int NumberLogRecords { get; set; }
    }
}
