namespace VELTATIA.TRS.Validation.Core.Interface
{
    /// <summary>
    /// Builds the validation reports of a job: the preview, the checklist and the document matrix.
    /// </summary>
    public interface IReportJob
    {
        string PreviewReport(long jobKey);
        string ChecklistReport(long jobKey);
        string GetDocumentMatrix(string region, string version);
    }
}
