/*
 * Streamed request for adding a rendition to a file; credential, file and content-type string are
 * mandatory headers, the content is the body.
 */
using System.IO;
using System.ServiceModel;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract]
    public class FileAddRenditionRequest
    {
        [MessageHeader(MustUnderstand = true)]
        public DmsCredential CachedCredential { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DmsFile File { get; set; }

        /// <summary>
        /// Plain string, not the ContentType domain type used by the document requests.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string DmsContentType { get; set; }
 
        [MessageBodyMember(Order = 1)]
        public Stream Stream { get; set; }
    }
}
