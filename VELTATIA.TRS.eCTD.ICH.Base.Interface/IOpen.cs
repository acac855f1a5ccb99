namespace VELTATIA.TRS.eCTD.ICH.Base.Interface
{
    /// <summary>
    /// Opens the ICH part of a submission; the opening itself is the eCTD core's.
    /// </summary>
    public interface IOpen
    {
    }
}
