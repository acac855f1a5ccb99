using VELTATIA.TRS.WCF.DMS.Domain;
using System.ServiceModel;
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    /// <summary>
    /// Message contract variant of DmsFileResponse; Result is the message body.
    /// </summary>
    [MessageContract]
    public class DmsFileMessageResponse : MessageResponseBase
    {
        [MessageBodyMember]
        public DmsFile Result { get; set; }

        public DmsFileMessageResponse() : base()
        {
            
        }

        public DmsFileMessageResponse(DmsFile res) : this()
        {
            Result = res;
        }
    }
}
