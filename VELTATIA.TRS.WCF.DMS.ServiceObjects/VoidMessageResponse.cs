/*
 * Message-contract reply that adds nothing to MessageResponseBase, for operations returning no
 * data.
 */
using System.ServiceModel;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract]
    public class VoidMessageResponse : MessageResponseBase
    {
    }
}
