/*
 * Region validation profile with no members beyond the shared Profile.
 */
namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ValidationEngine
{
    public class Profile : VELTATIA.TRS.Common.Region.Core.Base.Logic.ValidationEngine.Profile
    {
    }
}
