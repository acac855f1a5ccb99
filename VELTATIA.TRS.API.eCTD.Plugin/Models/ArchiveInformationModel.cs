using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Archive state of an application (Key is its key, with the archived submissions below it) or of one archived submission.
    /// </summary>
    public class ArchiveInformationModel
    {
        public string Key { get; set; }
        public int AllSubsCount { get; set; }
        public List<ArchiveInformationModel> ArchivedSubmissionList { get; set; }
    }
}
