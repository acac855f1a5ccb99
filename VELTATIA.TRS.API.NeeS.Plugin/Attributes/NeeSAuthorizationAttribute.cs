/*
 * Declares no members, so it inherits all behavior of TrsAuthorizationAttribute.
 */
using VELTATIA.TRS.API.Core.Attributes;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.NeeS.Plugin.Attributes
{
	public class NeeSAuthorizationAttribute : TrsAuthorizationAttribute
	{
	}
}
