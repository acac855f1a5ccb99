/*
 * Hands out the next temporary folder id and the status key used for open comments.
 */
namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IApplicationLoader
    {
        long GetNextTemporaryFolderID();
        long GetOpenCommmentStatusKey();
    }
}
