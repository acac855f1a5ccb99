/*
 * Pairs a DMS file with a content type.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class DmsContentModel
    {
        public string ContentType { get; set; }

        public DmsFileModel DmsFile { get; set; }
    }
}
