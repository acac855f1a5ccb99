namespace VELTATIA.TRS.Viewer.Ectd.ICH.Interface
{
    /// <summary>A detector of the ICH DTD version of an archived submission; the processors collect every registered one.</summary>
    public interface IArchivedIchDtdDetector
    {
    }
}
