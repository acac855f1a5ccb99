/*
 * Subclass of MetaDataGroupAckInfo with no added members, used as the element type of the
 * SubstanceInfo lists.
 */
namespace VELTATIA.TRS.Common.Integration.Core.Model
{
    public class Substance : MetaDataGroupAckInfo
    {
        public Substance()
        {
        }
    }
}
