namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Annotation
{
    /// <summary>
    /// A page of the annotation report of a dossier.
    /// </summary>
    public class AnnotationsReportRequestModel
    {
        public long DossierKey { get; set; }
        public string DossierType { get; set; }
        public int NextPage { get; set; }
    }
}
