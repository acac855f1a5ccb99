/*
 * Streamed folder-level request like the attribute variant but without attributes, and with the
 * content type as a plain string header instead of the ContentType type.
 */
using System.IO;
using System.ServiceModel;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract]
    public class FolderCreateRenditionWithStreamRequest
    {
        [MessageHeader(MustUnderstand = true)]
        public DmsCredential cachedCredential { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DmsFolder Folder { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string Path { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DocumentType DocumentType { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string DmsContentType { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public NextVersion NextVersion { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DmsCredential DmsCredential { get; set; }

        /// <summary>
        /// Because this Stream is the only body member, every other value must stay a header for
        /// streaming to work.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public Stream Stream { get; set; }
    }
}
