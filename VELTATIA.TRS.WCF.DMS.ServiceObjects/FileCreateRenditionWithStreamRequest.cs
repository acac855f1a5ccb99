/*
 * Streams rendition content for a file, with the file, next-version choice and typed ContentType
 * as mandatory SOAP headers.
 */
using System.IO;
using System.ServiceModel;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract]
    public class FileCreateRenditionWithStreamRequest
    {
        /// <summary>
        /// The only credential header; there is no separate DmsCredential member as in the document
        /// variant.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public DmsCredential cachedCredential { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DmsFile File { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public NextVersion NextVersion { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public ContentType ContentType { get; set; }

        [MessageBodyMember(Order = 1)]
        public Stream Stream { get; set; }
    }
}
