/*
 * Gives this region a validation profile that Unity builds through the base's parameterless
 * constructor.
 */
using Unity;

namespace VELTATIA.TRS.Validation.Region.UnitedStates.V2_0_1.Logic.ValidationEngine
{
    public class Profile : Base.Logic.ValidationEngine.Profile
    {
        [InjectionConstructor]
        public Profile() : base()
        {
        }
    }
}
