/*
 * Header-only request for fetching a file: there is no body member, so the credential, local path,
 * checksum and DmsFile all travel as mandatory SOAP headers.
 */
using System.ServiceModel;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract] 
    public class FileGetFileRequest
    {
        [MessageHeader(MustUnderstand = true)]
        public DmsCredential CachedCredential { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string LocalPath { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string Checksum { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DmsFile DmsFile { get; set; }
    }
}
