/*
 * Column names for metadata rows, with a NodeGroupKey, SortOrder, IsHidden and a MetaDataFile
 * column beside the name and value.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class MetaDataColumn
    {
        public const string MetaDataKey = "MetaDataKey";
        public const string MetaDataName = "MetaDataName";
        public const string MetaDataValue = "MetaDataValue";
        public const string SortOrder = "SortOrder";
        public const string NodeGroupKey = "NodeGroupKey";
        public const string IsHidden = "IsHidden";
        public const string MetaDataFile = "MetaDataFile";
    }
}
