/*
 * Subclass of MetaDataGroupAckInfo with no added members, giving DossierDetail.Appendix32Info its
 * own element type.
 */
namespace VELTATIA.TRS.Common.Integration.Core.Model
{
    public class Appendix32 : MetaDataGroupAckInfo
    {
        public Appendix32()
        {
        }
    }
}
