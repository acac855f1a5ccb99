/*
 * Validation-side Profile type that inherits the common Profile unchanged.
 */
namespace VELTATIA.TRS.Validation.Region.Core.Base.ValidationEngine
{
    public class Profile : VELTATIA.TRS.Common.Region.Core.Base.Logic.ValidationEngine.Profile
    {
    }
}
