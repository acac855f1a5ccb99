/*
 * Message-contract reply whose rendition travels as a mandatory SOAP header, next to the inherited
 * status headers.
 */
using System.ServiceModel;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract]
    public class CreateRenditionWithResponse : MessageResponseBase
    {
        [MessageHeader(MustUnderstand = true)]
        public DmsRendition Result { get; set; }
    }
}
