namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Sets the file tag and site of a study's document content leaf, with the user's answers to the overwrite warnings.
    /// </summary>
    public class AssignFileTagRequestModel
    {
        public long ApplicationKey { get; set; }
        public long SubmissionKey { get; set; }
        public long StudyNodeKey { get; set; }
        public long DocContentLeafNodeKey { get; set; }
        public string FileTag { get; set; }
        public string SiteId { get; set; }
        public bool AcceptOverwriteFileTag { get; set; }
        public bool AcceptOverwriteSiteId { get; set; }
    }
}
