/*
 * Describes a document stream: the stream id and document type, a server and key with a flag for
 * whether the key is encrypted, download-only and media flags, the media type, XFA presence, the
 * file name and a conversion-failed flag.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class FileStreamInfo
    {
        public string StreamId { get; set; }

        public string DocType { get; set; }

        public string PdftronServer { get; set; }

        public string PdfTronKey { get; set; }

        public bool SupportDownloadOnly { get; set; }

        public bool IsMediaFile { get; set; }

        public string MediaType { get; set; }

        public bool IsPDFTronLicenseEncrypted { get; set; }

        public bool IsContainsXFA { get; set; }

        public string FileName { get; set; }

        public bool ConversionFailed { get; set; }
    }
}
