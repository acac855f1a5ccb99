/*
 * Column names for report styles: the key, the style name and a ReportStyle column.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class ReportStyleColumn
    {
        public const string ReportStyleKey = "ReportStyleKey";
        public const string StyleName = "StyleName";
        public const string ReportStyle = "ReportStyle";
    }
}
