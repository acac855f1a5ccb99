using System;

namespace VELTATIA.TRS.Viewer.JobView.Entity
{
    /// <summary>One day of the caching job widget: how many caching and discovery jobs started that day.</summary>
    public class CachingJobWiget
    {
        public DateTime CachedDate { get; set; }

        /// <summary>The day as yyyy/MM/dd.</summary>
        public string CachedOnlyDate { get; set; }

        public long Caching { get; set; }

        public long Discovery { get; set; }
    }
}
