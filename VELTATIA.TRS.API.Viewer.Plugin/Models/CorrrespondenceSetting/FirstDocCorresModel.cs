namespace VELTATIA.TRS.API.Viewer.Plugin.Models.CorrrespondenceSetting
{
    /// <summary>
    /// A FirstDoc correspondence setting: the docbase and the document type, sub type and unit of
    /// its correspondences.
    /// </summary>
    public class FirstDocCorresModel
    {
        public string Docbase { get; set; }
        public string DocumentType { get; set; }
        public string DocumentSubType { get; set; }
        public string DocumentUnit { get; set; }
    }
}
