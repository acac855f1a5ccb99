/*
 * Streamed check-in request: metadata and two credentials go as mandatory SOAP headers, the
 * content as the only body.
 */
using System.IO;
using System.ServiceModel;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract]
    public class DocumentCheckInRequest
    {
        [MessageHeader(MustUnderstand = true)]
        public DmsCredential cachedCredential { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DmsCredential DmsCredential { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DmsDocument Document { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public NextVersion NextVersion { get; set; }

        /// <summary>
        /// A streamed Stream body cannot share the body with other members, so any new field must
        /// be a header.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public Stream Stream { get; set; }
    }
}
