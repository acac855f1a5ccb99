namespace VELTATIA.TRS.API.Core.Business
{
    /// <summary>
    /// The DMS browse dialog's search helpers; the DMS search takes it from the container.
    /// </summary>
    public class BrowseDialogUtilities
    {
    }
}
