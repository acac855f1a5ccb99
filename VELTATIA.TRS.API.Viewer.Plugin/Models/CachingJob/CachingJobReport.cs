using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.CachingJob
{
    /// <summary>
    /// A page of caching jobs, dates in the user's time zone and format.
    /// </summary>
    public class CachingJobReport
    {
        public List<CachingJobDataItem> JobViewList { get; set; }
        public int TotalRecord { get; set; }
    }
}
