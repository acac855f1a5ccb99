/*
 * Subclass of MetaDataGroupAckInfo with no added members; Product keeps a list of these in
 * excipients.
 */
namespace VELTATIA.TRS.Common.Integration.Core.Model
{
    public class Excipient : MetaDataGroupAckInfo
    {
        public Excipient()
        {
        }
    }
}
