namespace VELTATIA.TRS.DB.Interface.Tables.IPub
{
    /// <summary> PubExplorerColumn constants. </summary>
    public class PubExplorerColumn
    {
        /// <summary> Primary Key. </summary>
        public const string PubExplorerKey = "PubExplorerKey";
        /// <summary> Name of the object. </summary>
        public const string Name = "Name";
        /// <summary> Type of object. </summary>
        public const string Type = "Type";
        /// <summary> Parent object key. </summary>
        public const string ParentObjectKey = "ParentObjectKey";
    }
}
