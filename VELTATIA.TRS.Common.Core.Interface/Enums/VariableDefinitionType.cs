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
		unknown,
		MultiLanguage,
		UserDefinedMappingPair,
		PublishTime,
		// Names the variable definitions and their collection use for the kinds above
		Identifier = identifier,
		AttributeIdentifier = attribute,
		Attribute = attribute,
		NumberFormat = numberformat,
		Number = numberformat,
		Metadata = metadata,
		MetadataCategory = metadataCategory,
		MetaData = metadataCategory
	}
}
