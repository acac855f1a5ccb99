/*
 * WCF message-contract reply that sends a Stream as its body alongside MessageResponseBase's
 * members.
 */
using System.IO;
using System.ServiceModel;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract]
    public class StreamMessageResponse: MessageResponseBase
    {
        [MessageBodyMember(Order = 1)]
        public Stream Stream { get; set; }
    }
}
