namespace VELTATIA.TRS.DB.Interface.Tables.IPub
{
    /// <summary> NodesColumn constants. </summary>
    public class NodesColumn
    {
        /// <summary> Primary Key of the table. </summary>
        public const string NodeKey = "NodeKey";
        /// <summary> Node Type (Key in URIs_Ipub_NodeType table). </summary>
        public const string Type = "Type";
        /// <summary> Node Number eg : 1.2.1.1. </summary>
        public const string NodeNumber = "NodeNumber";
        /// <summary> Node Title. </summary>
        public const string NodeTitle = "NodeTitle";
        /// <summary> Parent Node Key (0 if no Parent). </summary>
        public const string ParentNodeKey = "ParentNodeKey";
        /// <summary> Sort order of the node. </summary>
        public const string SortOrder = "SortOrder";
        /// <summary> Foreign Key of Publication. </summary>
        public const string PublicationKey = "PublicationKey";
        /// <summary> Foreign Key of  URI_IPub_Volume table. </summary>
        public const string VolumeKey = "VolumeKey";
        /// <summary> Bookmark options of a node. </summary>
        public const string BookmarkOptions = "BookmarkOptions";
        /// <summary> Node is split or not. </summary>
        public const string IsSplitDocument = "IsSplitDocument";
        /// <summary> node is starting node of the volume. </summary>
        public const string IsStartOfVolume = "IsStartOfVolume";
        /// <summary> Omit the node from table of contents. </summary>
        public const string OmitFromToc = "OmitFromToc";
        /// <summary> node sheet color. </summary>
        public const string SheetColor = "SheetColor";
        /// <summary> reference to object. </summary>
        public const string ReferenceObjectKey = "ReferenceObjectKey";
        /// <summary> node can be scaled down or not. </summary>
        public const string IsScaleDown = "IsScaleDown";
        /// <summary> short title of the node. </summary>
        public const string ShortTitle = "ShortTitle";
        /// <summary> output mapping of the node. </summary>
        public const string OutputMapping = "OutputMapping";
        /// <summary> hybrid output file key of the node. </summary>
        public const string HybridOutputFile = "HybridOutputFileKey";
        /// <summary> metadata entry key. </summary>
        public const string MetadataEntryKey = "MetadataEntryKey";
    }
}
