namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Annotation
{
    /// <summary>
    /// The annotation report of a dossier, kept to the documents of a review task.
    /// </summary>
    public class AnnotationsReportByTaskRequestModel : AnnotationsReportRequestModel
    {
        public long TaskId { get; set; }
    }
}
