/*
 * Read-only title, description and tag that a widget item exposes.
 */
namespace VELTATIA.TRS.API.Core.Models.Widgets
{
	public interface IWidgetItemInfo
	{
		string Title { get; }
		string Description { get; }
		string Tag { get; }
	}
}
