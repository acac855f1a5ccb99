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
		CoverPagesTabsAndSlipsheets
	}
}
