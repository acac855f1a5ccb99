namespace VELTATIA.TRS.DB.Interface.Tables.IPub
{
    /// <summary> TableEntryNodeColumn constants. </summary>
    public class TableEntryNodeColumn
    {
        /// <summary> Primary Key. </summary>
        public const string TableEntryNodeKey = "TableEntryNodeKey";
        /// <summary> Foreign Key of Node. </summary>
        public const string TableNodeID = "TableNodeID";
        /// <summary> Id of the object. </summary>
        public const string ReferenceObjectID = "ReferenceObjectID";
        /// <summary> Text of the object. </summary>
        public const string Text = "Text";
        /// <summary> node is omitted or not. </summary>
        public const string IsOmitted = "IsOmitted";
        /// <summary> type of the entry. </summary>
        public const string TableEntryType = "TableEntryType";
    }
}
