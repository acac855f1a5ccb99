/*
 * Describes one chunk of a chunked file upload: the upload and file ids, the name and paths, the
 * content type, the chunk's index, the total chunk count and the whole file's size.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class ChunkMetadataModel
    {
        public string UploadUid { get; set; }
        public string FileName { get; set; }
        public string RelativePath { get; set; }
        public string ContentType { get; set; }
        public long ChunkIndex { get; set; }
        public long TotalChunks { get; set; }
        public long TotalFileSize { get; set; }
        public string FileUid { get; set; }
        public string WebkitRelativePath { get; set; }
    }
}
