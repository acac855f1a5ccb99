using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Summary of one submission identified by SubmissionKey, with its creator and leaf count.
    /// </summary>
    public class SubmissionInformationModel
    {
        public long SubmissionKey { get; set; }
        public DateTime CreationDate { get; set; }
        public string CreatedBy { get; set; }
        public string DestinationLocation { get; set; }
        public long NumberOfLeafs { get; set; } 
    }
}
