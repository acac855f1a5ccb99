namespace VELTATIA.TRS.Common.Core.Interface.Enums
{
	/// <summary>
	/// The kinds of variable; unknown is used when none of the others fits.
	/// </summary>
	public enum VariableDefinitionType
	{
		identifier,
		attribute,
		optional,
		numberformat,
		metadata,
		metadataCategory,
		unknown
	}
}
