/*
 * Plain shapes for a per-region job queue view. JobqueueByRegionDbModel is the flat row:
 * application key, numeric job type, region, product and seconds. The other types are output: a
 * bar chart across all regions, a pie chart for one named region, and per-job-type totals. Nothing
 * here fills or checks these types, so any agreement between the lists, arrays and totals depends
 * on the code that builds them.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class JobqueueByByRegionViewModel
    {
        public string[] Region { get; set; }
        public ChartBarAllRegion BarChart { get; set; }
        public ChartPieByRegion PieChart { get; set; }

        public List<BarChartJobTypeViewModel> JobTypeTotal { get; set; }

        /// <summary>
        /// Every new instance starts with true unless the caller sets it otherwise.
        /// </summary>
        public bool IsShowAllRegion { get; set; } = true;
    }

    public class ChartBarAllRegion
    {
        public List<BarChartJobTypeViewModel> TotalJobType { get; set; }
        public List<RegionData> RegionData { get; set; }
    }

    public class BarChartJobTypeViewModel
    {
        public string JobType { get; set; }
        public int Total { get; set; }
    }

    public class RegionData
    {
        public string Region { get; set; }
        /// <summary>
        /// A bare int array; nothing in this type records which job type each slot stands for.
        /// </summary>
        public int[] JobTypeData { get; set; }
        public int Total { get; set; }
    }

    public class ChartPieByRegion
    {
        public string RegionName { get; set; }
        public List<BarChartJobTypeViewModel> Data { get; set; }
    }

    public class JobqueueByRegionDbModel
    {
        public long ApplicationKey { get; set; }
        /// <summary>
        /// JobType is a number in this row but a string in BarChartJobTypeViewModel, so moving from
        /// one to the other needs a conversion.
        /// </summary>
        public int JobType { get; set; }
        public string Region { get; set; }
        public string ProductName { get; set; }
        public int TotalSecond { get; set; }
    }
}
