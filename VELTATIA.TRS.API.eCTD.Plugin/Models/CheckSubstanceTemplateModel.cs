namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Node groups (keys as text) whose substance template a client wants to change to the named template.
    /// </summary>
    public class CheckSubstanceTemplateModel
    {
        public long ApplicationKey { get; set; }
        public long SubmissionId { get; set; }
        public string Nodegroups { get; set; }
        public string TemplateName { get; set; }
    }
}
