/*
 * Display states of a side tab, numbered from zero.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
	public enum SideTabStatus
	{
		Normal = 0,
		Selected = 1,
		Dragged = 2
	}
}
