/*
 * Status totals by region. Each status has a name, an id and a list of Region entries. Each entry
 * repeats the status name and adds a region name and a 64-bit count.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class SubmissionStatusModel
    {
        public string StatusName { get; set; }
        public long StatusId { get; set; }
        public List<Region> Regions { get; set; }
    }

    public class Region
    {
        public string StatusName { get; set; }
        public string RegionName { get; set; }
        public long Count { get; set; }
    }
}
