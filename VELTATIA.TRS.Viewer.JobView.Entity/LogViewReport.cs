using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.JobView.Entity
{
    /// <summary>A page of caching logs and the number of logs the condition matches.</summary>
    public class LogViewReport
    {
        public List<CachingLog> LogViewlList { get; set; } = new List<CachingLog>();

        public int TotalRecord { get; set; }
    }
}
