/*
 * Holds a title and a short title as two public string fields.
 */
namespace VELTATIA.TRS.Pub.Framework.Logic
{
	public struct PlaceholderDragDrop
	{
		public string Title;
		public string ShortTitle;
	}
}
