/*
 * Subclass of MetaDataGroupAckInfo with no added members, giving DossierDetail.NovelExcipientInfo
 * its own element type.
 */
namespace VELTATIA.TRS.Common.Integration.Core.Model
{    
    public class NovelExcipient : MetaDataGroupAckInfo
    {   
        public NovelExcipient()
        {
        }
    }
}
