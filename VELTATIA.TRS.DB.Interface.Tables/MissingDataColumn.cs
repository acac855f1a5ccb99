/*
 * Column names for missing-data rows; MissingDataKey also appears in HistoryObjectColumn, with
 * DataKey as a separate column.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class MissingDataColumn
    {
        public const string DataKey = "DataKey";
        public const string SubPubMappingKey = "SubPubMappingKey";
        public const string MissingDataKey = "MissingDataKey";
        public const string NodeName = "NodeName";
        public const string FileName = "FileName";
    }
}
