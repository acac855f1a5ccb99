/*
 * Streamed request creating a file from content: name and target folder travel as mandatory
 * headers, the content as the body.
 */
using System.IO;
using System.ServiceModel;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract]
    public class FileCreateFromStreamRequest
    {
        [MessageHeader(MustUnderstand = true)]
        public DmsCredential cachedCredential { get; set; }

        // string of path and filename
        [MessageHeader(MustUnderstand = true)]
        public string FileName;

        //destination Folder
        [MessageHeader(MustUnderstand = true)] 
        public DmsFolder TargetFolder { get; set; }

        /// <summary>
        /// No NextVersion or content type is sent, unlike the check-in and rendition requests.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public Stream Stream { get; set; }
    }
}
