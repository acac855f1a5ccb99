/*
 * Subclass of MetaDataGroupAckInfo with no added members, used as the element type of the
 * IndicationInfo lists.
 */
namespace VELTATIA.TRS.Common.Integration.Core.Model
{
    public class Indication : MetaDataGroupAckInfo
    {
        public Indication()
        {
        }
    }
}
