/*
 * WCF message-contract request: the rendition content is the body, and the version, content type
 * and credentials travel as must-understand headers.
 */
using System.IO;
using System.ServiceModel;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract]
    public class VersionCreateRenditionRequest
    {
        /// <summary>
        /// Sole body member, as WCF requires when a message contract's body is a Stream.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public Stream Stream { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DmsCredential cachedCredential { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DmsVersion Version { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public ContentType ContentType { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DmsCredential DmsCredential { get; set; }
    }
}
