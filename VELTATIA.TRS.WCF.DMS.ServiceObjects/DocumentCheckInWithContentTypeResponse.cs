/*
 * Replies to a check-in with content type by returning a DmsRendition in the body, not a
 * DmsVersion.
 */
using System.ServiceModel;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract]
    public class DocumentCheckInWithContentTypeResponse : MessageResponseBase
    {
        [MessageBodyMember]
        public DmsRendition Result { get; set; }
    }
}
