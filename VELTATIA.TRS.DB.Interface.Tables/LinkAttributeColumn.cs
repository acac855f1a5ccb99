/*
 * Upper-case, underscore-separated column names for hyperlink attributes; HeyperLinkKey maps to
 * HYPERLINK_KEY, the same string as in LmHyperlinkColumn and LinkRelationShipColumn.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class LinkAttributeColumn
	{
		public const string LinkAttributeKey = "LINKATTRIBUTE_KEY";
		public const string HeyperLinkKey = "HYPERLINK_KEY";
		public const string Author = "AUTHOR";
		public const string Owner = "OWNER";
		public const string AppCategory = "APPCATEGORY";
		public const string Keyword = "KEYWORD";
		public const string Status = "STATUS";
		public const string ReadOnly = "READONLY";
		public const string ShareLink = "SHARELINK";
		/// <summary>
		/// ISRECONCILED and ISMIGRATE also appear with identical values in
		/// LmBookmarkattributeColumn.
		/// </summary>
		public const string IsReconciled = "ISRECONCILED";
		public const string IsMigrate = "ISMIGRATE";

    }
}
