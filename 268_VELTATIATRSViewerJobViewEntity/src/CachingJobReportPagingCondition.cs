using VELTATIA.TRS.Viewer.Entity.Report;

namespace VELTATIA.TRS.Viewer.JobView.Entity
{
    /// <summary>
    /// Which caching jobs a report shows. The filter values are text as the screen sends them
    /// ("-1" for any); the region lists are comma-separated ("None" for no region).
    /// </summary>
    public class CachingJobReportPagingCondition : AbstractPagingCondition
    {
        public long Id { get; set; }

        public long JobId { get; set; }

        public string JobType { get; set; }

        public string DossierType { get; set; }

        public string Status { get; set; }

        public string StartDateTime { get; set; }

        public string EndDateTime { get; set; }

        public string Lang { get; set; }

        public bool IsManual { get; set; }

        public bool IsSupportECopy { get; set; }

        public bool IsSupportEStar { get; set; }

        public string ListRegionSupporteCTD { get; set; }

        public string ListRegionSupporteCTD4 { get; set; }

        public string ListRegionSupportEAEU { get; set; }
    }
}
