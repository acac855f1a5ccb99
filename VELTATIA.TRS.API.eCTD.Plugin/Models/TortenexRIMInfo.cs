/*
 * Record derived from ModelBase that holds application and submission ids, names and types, plus
 * region, volume and archive status, all as strings with no checks.
 */
using VELTATIA.TRS.API.Core.Models;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class TortenexRIMInfo : ModelBase
    {
        public string ApplicationID { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationType { get; set; }
        public string SubmissionName { get; set; }
        public string SubmissionType { get; set; }
        public string Region { get; set; }
        public string Volume { get; set; }
        public string ArchiveStatus { get; set; }
    }
}
