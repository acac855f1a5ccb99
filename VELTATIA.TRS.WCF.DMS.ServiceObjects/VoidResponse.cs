/*
 * Reply with no result, carrying just ResponseBase's success flag and message.
 */
namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    public class VoidResponse : ResponseBase
    {
    }
}
