using System.Collections.Generic;

namespace VELTATIA.TRS.API.Val.Plugin.Models
{
    /// <summary>
    /// A new validation job: the index file to validate, its DTD as "region version", the modules
    /// as hex-digit flags (0x1 = M1 up to 0x10000 = M5), the categories and the profile to use.
    /// </summary>
    public class ValidationJobModel
    {
        public string SubmissionLocation { get; set; }
        public string SubmissionDtd { get; set; }
        public int ValidatedModules { get; set; }
        public IDictionary<string, string> ValidatedCategories { get; set; }
        public bool DoesExport { get; set; }
        public string ProfileRegion { get; set; }
        public string ProfileVersion { get; set; }
        public long ProfileId { get; set; }
        public string ProfileName { get; set; }
        public bool SkipValidationForPDFA { get; set; }
        public int? ProductId { get; set; }
    }
}
