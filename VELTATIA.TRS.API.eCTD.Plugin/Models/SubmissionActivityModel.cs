namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Who last worked on a submission and when.
    /// </summary>
    public class SubmissionActivityModel
    {
        public long ApplicationKey { get; set; }
        public long SubmissionKey { get; set; }
        public string UserName { get; set; }
        public string DisplayedName { get; set; }
        public string LastActivityDate { get; set; }
    }
}
