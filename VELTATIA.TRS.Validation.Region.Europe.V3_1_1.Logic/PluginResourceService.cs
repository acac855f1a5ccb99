/*
 * Version-specific PluginResourceService that adds nothing to the common core base class.
 */
namespace VELTATIA.TRS.Validation.Region.Europe.V3_1_1.Logic
{
	public class PluginResourceService : VELTATIA.TRS.Common.Core.Logic.PluginResourceService
	{
	}
}
