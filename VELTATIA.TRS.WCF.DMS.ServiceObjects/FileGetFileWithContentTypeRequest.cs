/*
 * Same header-only fetch request as the plain variant, plus a content-type string header; no body
 * member is declared.
 */
using System.ServiceModel;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract]
    public class FileGetFileWithContentTypeRequest
    {
        [MessageHeader(MustUnderstand = true)]
        public DmsCredential CachedCredential { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string LocalPath { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string Checksum { get; set; }

        /// <summary>
        /// A string name, not the ContentType domain type; each header is MustUnderstand, so a
        /// receiver that cannot process it faults.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string DmsContentType { get; set; }
        
        [MessageHeader(MustUnderstand = true)]
        public DmsFile DmsFile { get; set; }
    }
}
