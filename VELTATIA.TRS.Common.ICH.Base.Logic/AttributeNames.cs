/*
 * Reuses the core attribute names unchanged, adding no members.
 */
namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
	public class AttributeNames : Core.Logic.AttributeNames
	{
	}
}
