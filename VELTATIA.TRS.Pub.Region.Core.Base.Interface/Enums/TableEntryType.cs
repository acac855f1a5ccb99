namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums
{
	public enum TableEntryType
	{
		/// <summary>
		/// Kind of source a table entry was built from.
		/// </summary>
		Outline,
		Table,
		Document,
		Bookmark,
		ActivityNode,
		LinkNode,
		XRefNode,
		// An entry for a node of the tree (an outline node).
		Node = Outline
	}
}
