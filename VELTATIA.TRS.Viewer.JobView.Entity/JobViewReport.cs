using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.JobView.Entity
{
    /// <summary>A page of caching jobs and the number of jobs the condition matches.</summary>
    public class JobViewReport
    {
        public List<CachingJob> JobViewList { get; set; } = new List<CachingJob>();

        public int TotalRecord { get; set; }
    }
}
