using System;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.Viewer.JobView.Entity
{
    /// <summary>One step of a caching job: what was done to which object, and how it ended.</summary>
    [Serializable]
    public class CachingLog
    {
        public long Id { get; set; }

        public long CachingJobId { get; set; }

        public DateTime StartDateTime { get; set; }

        /// <summary>StartDateTime as the report shows it, in the user's time zone.</summary>
        public string StartDateTimeString { get; set; }

        public string Action { get; set; }

        public string ObjectType { get; set; }

        public string ObjectName { get; set; }

        public string AddtionalInfo { get; set; }

        public JobStatus Status { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>Resource key of the description; Param0 to Param3 fill its placeholders.</summary>
        public string StringResourceID { get; set; }

        public string Param0 { get; set; }

        public string Param1 { get; set; }

        public string Param2 { get; set; }

        public string Param3 { get; set; }
    }
}
