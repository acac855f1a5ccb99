/*
 * Wraps a table entry's object as a node attribute model and derives OmitFromTable from the
 * entry's omitted flags.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models {
    public class TableEntryNodeModel : AbstractNodeAttributeModel {
        public Pub.Region.Core.Base.Interface.Enums.IsOmittedFlags OmittedFlags { get; set; }

        public TableEntryNodeModel() : base() { }

        public TableEntryNodeModel(ITableEntry tableEntry) : base(tableEntry.EntryObject as IPubNode) {
            OmittedFlags = tableEntry.OmittedFlags;
            // The test compares exact values: OmitSelf or None gives true, and any other value
            // gives false.
            OmitFromTable = OmittedFlags == Pub.Region.Core.Base.Interface.Enums.IsOmittedFlags.OmitSelf ||
                            OmittedFlags == Pub.Region.Core.Base.Interface.Enums.IsOmittedFlags.None;
        }
    }
}
