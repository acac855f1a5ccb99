/*
 * Column names for metadata values, with MetadataNameKey matching MetadataNameColumn's key string,
 * SubPubMappingKey shared with MissingDataColumn, two hint keys, IsHidden and LastUpdated.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class MetadataValueColumn
    {
        public const string MetadataValueKey = "MetadataValueKey";
        public const string MetadataNameKey = "MetadataNameKey";
        public const string SubPubMappingKey = "SubPubMappingKey";
        public const string Value = "Value";
        public const string HintProductKey = "HintProductKey";
        public const string HintSourceKey = "HintSourceKey";
        public const string IsHidden = "IsHidden";
        public const string LastUpdated = "LastUpdated";
    }
}
