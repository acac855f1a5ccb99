using System;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Agent
{
    public class SubmissionLastModifiedDateModel
    {
        public string SequenceNumber { get; set; }
        public DateTime LastModifiedDate { get; set; }
        /// <summary>
        /// In the user's time zone and format; empty when the date is unknown.
        /// </summary>
        public string LastModifiedDateFormat { get; set; }
        public int ErrorCode { get; set; }
    }
}
