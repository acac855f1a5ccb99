/*
 * Reply to a streamed check-in, returning a DmsVersion in the message body beside the inherited
 * status headers.
 */
using System.ServiceModel;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract]
    public class DocumentCheckInResponse : MessageResponseBase
    {
        [MessageBodyMember]
        public DmsVersion Result { get; set; }
    }
}
