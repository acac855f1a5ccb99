namespace VELTATIA.TRS.DB.Interface.Tables
{
    /// <summary>
    /// Store document's rendition like PDF or XML
    /// </summary>
    public class DmsRenditionColumn
    {
        /// <summary>
        /// DmsVersionKey links each rendition to its row in the version table.
        /// </summary>
        public const string DmsRenditionKey = "DmsRenditionKey";
        public const string DmsVersionKey = "DmsVersionKey";
        public const string ContentType = "ContentType";
        public const string IsPrimaryRendition = "IsPrimaryRendition";
        public const string PageCount = "PageCount";
    }
}
