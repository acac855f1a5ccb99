namespace VELTATIA.TRS.DB.Interface.Tables.IPub
{
    /// <summary> MetaDataEntryColumn constants. </summary>
    public class MetaDataEntryColumn
    {
        /// <summary> Primary Key. </summary>
        public const string MetaDataEntryKey = "MetaDataEntryKey";
        /// <summary> Foreign Key in URIs_IPub_Publications table. </summary>
        public const string PublicationKey = "PublicationKey";
        /// <summary> Name of the Tag. </summary>
        public const string MetaDataEntryName = "MetaDataEntryName";
        /// <summary> Sort order. </summary>
        public const string SortOrder = "SortOrder";
        /// <summary> use for empty and singing token metadata</summary>
        public const string ParentEntryKey = "ParentEntryKey";
        /// <summary> Use for category of metadata</summary>
        public const string Category = "Category";
    }
}
