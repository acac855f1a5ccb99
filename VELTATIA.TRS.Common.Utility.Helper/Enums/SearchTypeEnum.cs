/*
 * Named search kinds, numbered 0 through 10 in declared order by default.
 */
namespace VELTATIA.TRS.Common.Utility.Helper.Enums

{
	public enum SearchTypeEnum
	{
		DOCUMENTUM,
		LISTVIEW,
		DMS,
		SHAREPOINT,
		UNKNOWN,
		FullTextSearch,
		FreeText,
		Dql,
		All_DMS,
		Driver,
		Both
	}
}
