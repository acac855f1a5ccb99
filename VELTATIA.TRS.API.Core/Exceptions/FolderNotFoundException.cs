/*
 * Not-found exception for a folder, sharing its base's ID and Name handling.
 */
namespace VELTATIA.TRS.API.Core.Exceptions
{
    public class FolderNotFoundException : BaseItemNotFoundException
    {
        public FolderNotFoundException(string initialID) : base(initialID)
        {

        }
    }
}
