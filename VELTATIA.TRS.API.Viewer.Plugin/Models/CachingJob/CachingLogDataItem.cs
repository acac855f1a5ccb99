using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.CachingJob
{
    /// <summary>
    /// A log row of a caching job; StringResourceID holds the row's text in the asked language.
    /// </summary>
    public class CachingLogDataItem
    {
        public long Id { get; set; }
        public long CachingJobId { get; set; }
        public string StartDateTime { get; set; }
        public string Action { get; set; }
        public string ObjectType { get; set; }
        public string ObjectName { get; set; }
        public string AddtionalInfo { get; set; }
        public JobStatus Status { get; set; }
        public string ErrorMessage { get; set; }
        public string StringResourceID { get; set; }
        public string Param0 { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
    }
}
