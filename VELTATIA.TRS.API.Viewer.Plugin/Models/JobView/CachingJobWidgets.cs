/*
 * Holds discovery and caching figures as doubles, together with a non-nullable cached date.
 */
using System;
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.JobView
{
    public class CachingJobWidgets
    {
        public double Discovery { get; set; }
        public double Caching { get; set; }
        public DateTime CachedDate { get; set; }
    }
}
