using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Request to move a leaf into a folder, or into a study tagging file leaf when
    /// TargetElnerenLeafKey is set.
    /// </summary>
    public class MoveLeafRequestModel
    {
        public long SourceLeafKey { get; set; }
        public long TargetFolderKey { get; set; }
        public long? TargetElnerenLeafKey { get; set; }
        public string XlinkHref { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// A double allows a position between two existing sort orders without renumbering
        /// siblings.
        /// </summary>
        public double SortOrder { get; set; }
        public bool EnableNamingCheck { get; set; }
        public bool IgnoreUnderscore { get; set; }
        public Operation Operation { get; set; }
        public long LifecycleOrigin { get; set; }
        public string ModifiedFile { get; set; }
        public LeafType LeafType { get; set; }
        public bool IsElnerenLeaf { get; set; }
    }
}
