/*
 * Declares IRegionVersion, an empty interface with no members to implement.
 */
namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IRegionVersion
    {

    }
}
