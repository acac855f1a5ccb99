namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Assigns a leaf to a study as one of its document contents, with the user's answers to the warnings this may give.
    /// </summary>
    public class AssignToStudyRequestModel
    {
        public long ApplicationKey { get; set; }
        public long SubmissionKey { get; set; }
        public long StudyNodeKey { get; set; }
        public long SourceLeafNodeKey { get; set; }
        public bool AllowSameFile { get; set; }
        public bool AcceptAssignToOtherELNEREN { get; set; }
        public bool AcceptSameFileNameInELNEREN { get; set; }
    }
}
