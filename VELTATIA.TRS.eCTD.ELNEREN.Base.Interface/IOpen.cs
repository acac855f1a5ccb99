namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Interface
{
    /// <summary>
    /// Opens the ELNEREN part of a submission; the opening itself is the eCTD core's.
    /// </summary>
    public interface IOpen
    {
    }
}
