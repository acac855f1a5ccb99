/*
 * Streamed request that creates content under a folder at a given path, carrying document type,
 * attribute list, next-version choice, content type and two credentials as mandatory headers, with
 * the content as body.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;
using dmsCredentialDom = VELTATIA.TRS.WCF.DMS.Domain.DmsCredential;
using documentTypeDom = VELTATIA.TRS.WCF.DMS.Domain.DocumentType;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract]
    public class FolderCreateRenditionWithAttributesRequest
    {
        /// <summary>
        /// The aliases name the same domain DmsCredential and DocumentType types that other
        /// requests import directly.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public dmsCredentialDom cachedCredential { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DmsFolder Folder { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string Path { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public documentTypeDom DocumentType { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public IList<DmsAttribute> Attributes { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public NextVersion NextVersion { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public ContentType ContentType { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public dmsCredentialDom DmsCredential { get; set; }

        /// <summary>
        /// Sole body member, streamed after all headers have been read.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public System.IO.Stream Stream { get; set; }
    }
}
