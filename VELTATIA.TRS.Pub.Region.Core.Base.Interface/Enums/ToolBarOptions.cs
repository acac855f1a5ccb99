/*
 * Lists toolbar items in order: node movement commands, view and search commands, and numbered
 * separators between the groups.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums
{
	/// <summary>
	/// Summary description for ToolBarOptions.
	/// </summary>
	public enum ToolBarOptions
	{
		Promote,
		Demote,
        MoveUp,
        MoveDown,
        Seperator1,
        MovePrevVol,
        MoveNextVol,
        Seperator2,
        FlatView,
        Seperator3,
        Expand,
        Collapse,
        Refresh,
        Find,
		Seperator4,
		HideIcons
	}
}
