namespace VELTATIA.TRS.Viewer.EAEU.Interface
{
    /// <summary>Reads the DTD version and the submission name of an archived EAEU submission.</summary>
    public interface IArchivedEAEUDetector
    {
        string GetDtdVersion(object source);

        string GetSubmissionName(object source);
    }
}
