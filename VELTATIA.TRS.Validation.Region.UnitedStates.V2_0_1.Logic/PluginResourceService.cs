/*
 * Reuses the common plugin resource service unchanged under this region's namespace.
 */
namespace VELTATIA.TRS.Validation.Region.UnitedStates.V2_0_1.Logic
{
	public class PluginResourceService : Common.Core.Logic.PluginResourceService
	{

	}
}
