/*
 * Selects whether a publication query returns templates, publications, or both.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums
{
	public enum PublicationExecuteQueryType
	{
		OnlyTemplates,
		OnlyPublications,
		PublicationsAndTemplates
	}
}
