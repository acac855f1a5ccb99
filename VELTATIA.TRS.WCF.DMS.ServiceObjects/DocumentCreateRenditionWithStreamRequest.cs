/*
 * Streams rendition content for a document, with the document, next-version choice, content type
 * and both credentials as mandatory SOAP headers.
 */
using System.IO;
using System.ServiceModel;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract]
    public class DocumentCreateRenditionWithStreamRequest
    {
        [MessageHeader(MustUnderstand = true)]
        public DmsCredential cachedCredential { get; set; }
        
        [MessageHeader(MustUnderstand = true)]
        public DmsDocument Document { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public NextVersion NextVersion { get; set; }

        /// <summary>
        /// Typed domain ContentType here, whereas the file-level add-rendition request passes the
        /// content type as a plain string.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public ContentType ContentType { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DmsCredential DmsCredential { get; set; }
        
        [MessageBodyMember(Order = 1)]
        public Stream Stream { get; set; }
    }
}
