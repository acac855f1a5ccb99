using VELTATIA.TRS.Viewer.Entity.Report;

namespace VELTATIA.TRS.Viewer.JobView.Entity
{
    /// <summary>Which caching logs a report shows.</summary>
    public class CachingLogReportPagingCondition : AbstractPagingCondition
    {
        public long CachingJobId { get; set; }

        public string Lang { get; set; }
    }
}
