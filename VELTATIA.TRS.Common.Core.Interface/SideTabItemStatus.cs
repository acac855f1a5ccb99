/*
 * Display states of a side tab item, numbered from zero.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
	public enum SideTabItemStatus
	{
		Normal = 0,
		Selected = 1,
		Choosed = 2,
		Drag = 3
	}
}
