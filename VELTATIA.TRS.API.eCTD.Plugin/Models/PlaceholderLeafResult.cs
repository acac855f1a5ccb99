/*
 * Result of a placeholder leaf request: a folder ID and an error message.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class PlaceholderLeafResult
    {
        public long folderId { get; set; }
        public string errorMessage { get; set; }
    }
}
