using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.CachingJob
{
    /// <summary>
    /// A page of the log of a caching job, dates in the user's time zone and format.
    /// </summary>
    public class CachingLogReport
    {
        public List<CachingLogDataItem> LogViewList { get; set; }
        public int TotalRecord { get; set; }
    }
}
