/*
 * Not-found exception for a file, sharing its base's ID and Name handling.
 */
namespace VELTATIA.TRS.API.Core.Exceptions
{
    public class FileNotFoundException : BaseItemNotFoundException
    {
        public FileNotFoundException(string initialID) : base(initialID)
        {
        }
    }
}
