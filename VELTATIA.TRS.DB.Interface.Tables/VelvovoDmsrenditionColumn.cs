/*
 * Rendition column names with the same five strings as DmsRenditionColumn, including
 * IsPrimaryRendition and PageCount.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class VelvovoDmsrenditionColumn
    {
        public const string DmsRenditionKey = "DmsRenditionKey";
        public const string DmsVersionKey = "DmsVersionKey";
        public const string ContentType = "ContentType";
        public const string IsPrimaryRendition = "IsPrimaryRendition";
        public const string PageCount = "PageCount";
    }
}
