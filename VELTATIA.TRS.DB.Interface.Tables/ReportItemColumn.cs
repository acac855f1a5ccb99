/*
 * Lower-case column names for report items, unlike the mixed-case strings of most other classes
 * here, including a sql column and a variable column.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class ReportItemColumn
    {
        public const string ReportKey = "reportkey";
        public const string Name = "name";
        public const string Description = "description";
        public const string Category = "category";
        public const string Sql = "sql";
        public const string Variable = "variable";
        public const string Report = "report";
    }
}
