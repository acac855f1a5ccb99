/*
 * Auto-numbering request: the levels to apply, how and to which node types, and the IDs of the
 * nodes selected for it.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Enums;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class NeeSAutonumberTemplateModel
    {
        public NeeSAutonumberLevelModel[] AutoNumberLevels { get; set; }

        public AutoNumberApplication Application { get; set; }

        public NodeType[] TypeApplications { get; set; }

        public long[] SelectedNodeIds { get; set; }
    }
}
