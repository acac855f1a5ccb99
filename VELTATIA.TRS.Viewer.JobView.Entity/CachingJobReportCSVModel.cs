/*
 * A flat row of a caching job report for CSV export. It holds the start and end times both as
 * values and as text, plus the job's repository.
 */
using System;

namespace VELTATIA.TRS.Viewer.JobView.Entity
{
    /// <summary>A caching job as one CSV row: type, status and dossier type are localized text.</summary>
    public class CachingJobReportCSVModel
    {
        public long Id { get; set; }

        /// <summary>
        /// The times are nullable, so a row can carry no start or end time while the string forms
        /// still hold text.
        /// </summary>
        public DateTime? StartDateTime { get; set; }

        public DateTime? EndDateTime { get; set; }

        public string StartDateTimeString { get; set; }

        public string EndDateTimeString { get; set; }

        public string StatusFlag { get; set; }

        public string JobType { get; set; }

        public string UpdatingBy { get; set; }

        public string FolderName { get; set; }

        public string DossierType { get; set; }

        /// <summary>
        /// RepositoryKey is an int here, together with the repository's display name and whether it
        /// is an archived repository.
        /// </summary>
        public int RepositoryKey { get; set; }

        public string RepositoryName { get; set; }

        public bool IsArchivedRepository { get; set; }
    }
}
