/*
 * Version 3.1.1 validation profile, which Unity builds through the marked parameterless
 * constructor.
 */
using Unity;

namespace VELTATIA.TRS.Validation.Region.Europe.V3_1_1.Logic.ValidationEngine
{
    public class Profile : VELTATIA.TRS.Validation.Region.Europe.Base.Logic.ValidationEngine.Profile
	{
		[InjectionConstructor]
		public Profile()
		{
		}
	}
}
