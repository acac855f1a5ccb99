/*
 * Like the plain check-in request but with an explicit ContentType header; every metadata member
 * is a mandatory header and the stream alone forms the body.
 */
using System.IO;
using System.ServiceModel;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract]
    public class DocumentCheckInWithContentTypeRequest
    {
        [MessageHeader(MustUnderstand = true)]
        public DmsCredential cachedCredential { get; set; }
        
        [MessageHeader(MustUnderstand = true)]
        public DmsDocument Document { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public ContentType ContentType{ get; set; }

        [MessageHeader(MustUnderstand = true)]
        public NextVersion NextVersion { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DmsCredential DmsCredential { get; set; }

        /// <summary>
        /// Headers are read before the body, so the stream can be consumed last without buffering
        /// it whole.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public Stream Stream { get; set; }
    }
}
