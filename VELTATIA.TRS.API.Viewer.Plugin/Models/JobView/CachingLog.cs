using System;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.JobView
{
    /// <summary>
    /// One log entry written while a caching job runs.
    /// </summary>
    public class CachingLog
    {
        /// <summary>Integration id. 
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// CachingJob Id
        /// </summary>
        public long CachingJobId { get; set; }

        /// <summary>
        /// Job Start date Time
        /// </summary>
        public DateTime StartDateTime { get; set; }

        /// <summary>
        /// Cache Action
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Type of Cached data
        /// </summary>
        public string ObjectType { get; set; }

        /// <summary>
        /// Cached Data name
        /// </summary>
        public string ObjectName { get; set; }

        /// <summary>
        /// Additional information for particular node
        /// </summary>
        public string AddtionalInfo { get; set; }

        /// <summary>
        /// log status
        /// </summary>
        public JobStatus Status { get; set; }

        /// <summary>
        /// Error Message for log
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// StringResourceID message for log
        /// </summary>
        public string StringResourceID { get; set; }
        /// <summary>
        /// Param0 to Param3 fill in the message named by StringResourceID.
        /// </summary>
        public string Param0 { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
    }
}
