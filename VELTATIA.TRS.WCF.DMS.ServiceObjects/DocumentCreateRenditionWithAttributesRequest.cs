/*
 * Streams rendition content for a document along with an attribute list, next-version choice and
 * content type, all sent as mandatory headers.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract]
    public class DocumentCreateRenditionWithAttributesRequest
    {
        [MessageHeader(MustUnderstand = true)]
        public DmsCredential cachedCredential { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DmsDocument Document { get; set; }

        /// <summary>
        /// The whole list is serialized into one SOAP header, so a large list enlarges the header
        /// block rather than the streamed body.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public IList<DmsAttribute> Attributes { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public NextVersion NextVersion{ get; set; }

        [MessageHeader(MustUnderstand = true)]
        public ContentType ContentType { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DmsCredential DmsCredential { get; set; }

        [MessageBodyMember(Order = 1)]
        public System.IO.Stream Stream { get; set; }
    }
}
