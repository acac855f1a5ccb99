/*
 * Two job-queue-by-type shapes: a view row that pairs a numeric job type id with its text and a
 * total, and a flat row with application key, numeric job type, whole seconds and product name.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class JobqueueByTypeViewModel
    {
        public int JobTypeId { get; set; }
        public string JobType { get; set; }
        public int Total { get; set; }
    }

    public class JobqueueByTypeDbModel
    {
        public long ApplicationKey { get; set; }
        public int JobType { get; set; }
        public int TotalSecond { get; set; }
        public string ProductName { get; set; }
    }
}
