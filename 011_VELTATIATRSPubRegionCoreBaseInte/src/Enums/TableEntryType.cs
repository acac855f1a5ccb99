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
		Bookmark
	}
}
