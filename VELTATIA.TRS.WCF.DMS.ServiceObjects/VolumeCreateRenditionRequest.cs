/*
 * WCF message-contract request to create a rendition in a volume: the content is the body, and the
 * volume, full path, document type, attributes, NextVersion, content type and credentials travel
 * as must-understand headers.
 */
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract]
    public class VolumeCreateRenditionRequest
    {
        /// <summary>
        /// Must stay the only body member, since WCF requires a Stream body to stand alone.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public Stream Stream { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DmsCredential cachedCredential { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DmsVolume Volume { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string FullPath { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DocumentType DocumentType { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public IList<DmsAttribute> Attributes { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public NextVersion NextVersion { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public ContentType ContentType { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DmsCredential DmsCredential { get; set; }
    }
}
