/*
 * Request data identifying a publication node to check for a PDF rendition, with a cache flag.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class CheckPdfForRenditionModel
    {
        public long SelectedNodeId { get; set; }

        public long PubId { get; set; }

        public bool UseCache { get; set; }
    }
}
