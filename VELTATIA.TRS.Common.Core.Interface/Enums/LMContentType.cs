namespace VELTATIA.TRS.Common.Core.Interface.Enums
{
	/// <summary>
	/// The type of the content of a lifecycle modification;
	/// Used internally in the <see cref="LifeCycleModification"/> class, 
	/// but could be useful in other ways as well.
	/// </summary>
	public enum LMContentType
	{
		/// <summary>
		/// A modification of a pdflink hyperlink type
		/// </summary>
		Link = 1,

		/// <summary>
		/// A modification of a pdf bookmark
		/// </summary>
		Bookmark = 2,

		/// <summary>
		/// A modification of a pdf annotation
		/// </summary>
		Annotation = 3,

		ContentAnnotation = 4,

		Hyperlink = Link,
		LMCT_Link = Link,
		LMCT_Bookmark = Bookmark,
		LMCT_Content = ContentAnnotation,
	}
}
