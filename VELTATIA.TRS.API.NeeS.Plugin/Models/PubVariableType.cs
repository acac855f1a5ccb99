/*
 * Three named publication variable kinds, with Other for anything else.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
	public enum PubVariableType
	{
		PubVariableVN,
		PubVariableMN,
		PubVariableMVN,
		Other
	}
}
