using System;

namespace VELTATIA.TRS.Pub.Main.Base
{
    /// <summary>
    /// Class for Nodes Columns
    /// </summary>
    public class NodesColumn
    {
        /// <summary>
        /// public constant string
        /// </summary>
        public  const string NodeKey = "NodeKey";

        /// <summary>
        /// public constant string
        /// </summary>
        public  const string Type = "Type";

        /// <summary>
        /// public constant string
        /// </summary>
        public const string NodeNumber = "NodeNumber";

        /// <summary>
        /// public constant string
        /// </summary>
        public const string NodeTitle = "NodeTitle";

        /// <summary>
        /// public constant string
        /// </summary>
        public const string ParentNodeKey = "ParentNodeKey";

        /// <summary>
        /// public constant string
        /// </summary>
        public const string SortOrder = "SortOrder";

        /// <summary>
        /// public constant string
        /// </summary>
        public const string PublicationKey = "PublicationKey";

        /// <summary>
        /// public constant string
        /// </summary>
        public const string VolumeKey = "VolumeKey";

        /// <summary>
        /// public constant string
        /// </summary>
        public const string BookmarkOptions = "BookmarkOptions";

        /// <summary>
        /// public constant string
        /// </summary>
        public const string IsStartOfVolume = "IsStartOfVolume";

        /// <summary>
        /// public constant string
        /// </summary>
        public const string OmitFromToc = "OmitFromToc";

        /// <summary>
        /// public constant string
        /// </summary>
        public const string SheetColor = "SheetColor";

        /// <summary>
        /// public constant string
        /// </summary>
        public const string ReferenceObjectKey = "ReferenceObjectKey";

        /// <summary>
        /// public constant string
        /// </summary>
        public const string IsScaleDown = "IsScaleDown";

        /// <summary>
        /// public constant string
        /// </summary>
        public const string ShortTitle = "ShortTitle";

        /// <summary>
        /// public constant string
        /// </summary>
        public const string OutputMapping = "OutputMapping";

        /// <summary>
        /// public constant string
        /// </summary>
        public const string HybridOutputFile = "HybridOutputFileKey";

        /// <summary>
        /// public constant string
        /// </summary>
        public const string MetadataEntryKey = "MetadataEntryKey";

    }
}
