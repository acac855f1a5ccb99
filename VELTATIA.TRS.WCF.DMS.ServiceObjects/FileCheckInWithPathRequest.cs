/*
 * Streamed file check-in; the file, a local path, a content-type string and next-version choice
 * are mandatory headers, the content the body.
 */
using System.IO;
using System.ServiceModel;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract]
    public class FileCheckInWithPathRequest
    {
        /// <summary>
        /// Only one credential header here, unlike the document requests that carry both a cached
        /// and a DmsCredential.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public DmsCredential CachedCredential { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DmsFile File { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string LocalPath { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string DmsContentType { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public NextVersion NextVersion { get; set; }

        [MessageBodyMember(Order = 1)]
        public Stream Stream { get; set; }
    }
}
