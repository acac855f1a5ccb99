namespace VELTATIA.TRS.DB.Interface.Tables.IPub
{
    /// <summary> MetaDataColumn constants. </summary>
    public class MetaDataColumn
    {
        /// <summary> Foreign Key in URIs_IPub_MetaDataEntry table. </summary>
        public const string MetaDataKey = "MetaDataKey";
        /// <summary> Name of the Tag. </summary>
        public const string MetaDataName = "MetaDataName";
        /// <summary> Value of the tag. </summary>
        public const string MetaDataValue = "MetaDataValue";
        /// <summary> Sort order of the MetaData tags in a Node. </summary>
        public const string SortOrder = "SortOrder";
        /// <summary> Primary Key in URIs_IPub_MetaDataEntry table. </summary>
        public const string MetaDataEntryKey = "MetaDataEntryKey";
        /// <summary> Metadata Tag can be Hidden or not. </summary>
        public const string IsHidden = "IsHidden";
    }
}
