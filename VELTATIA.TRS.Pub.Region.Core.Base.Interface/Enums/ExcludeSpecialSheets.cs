namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums
{
	public enum ExcludeSpecialSheets
	{
		/// <summary>
		/// Combines cover pages, tabs and slip sheets; each combination is its own value, not a bit
		/// flag.
		/// </summary>
		None,
		Slipsheets,
		Tabs,
		TabsAndSlipsheets,
		CoverPages,
		CoverPagesAndSlipsheets,
		CoverPagesAndTabs,
		CoverPagesTabsAndSlipsheets,
		/// <summary>
		/// The exclusions a publish job's options name: inserts and placeholders, tabs, subsections,
		/// all special sheets (inserts, placeholders and tabs), and their combinations.
		/// </summary>
		EXCLUDE_NONE = None,
		EXCLUDE_INSERTS_AND_PLACEHOLDER = 8,
		EXCLUDE_TABS,
		EXCLUDE_SUBSECTIONS,
		EXCLUDE_SPECIAL_SHEETS,
		EXCLUDE_TABS_AND_SUBSECTIONS,
		EXCLUDE_IPS,
		EXCLUDE_SPECALSHEETS_TAB_SUBSECTIONS
	}
}
