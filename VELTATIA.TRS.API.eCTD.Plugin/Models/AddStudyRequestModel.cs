using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Adds a study (ELNEREN) built from a study file next to a main leaf of a folder.
    /// </summary>
    public class AddStudyRequestModel
    {
        public long ApplicationKey { get; set; }
        public long SubmissionKey { get; set; }
        public long TargetFolderKey { get; set; }
        public long MainLeafKey { get; set; }
        public string Filename { get; set; }
        public bool EnableNamingCheck { get; set; }
        public bool IgnoreUnderscore { get; set; }
        public double SortOrderIncrement { get; set; }
        public List<NameValueModel> EctdMappings { get; set; }
    }
}
