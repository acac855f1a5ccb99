/*
 * Holds one category as a name, info type and value, plus its node group. IsEqual treats two
 * categories as equal when Name and Value match case-sensitively, and it ignores InfoType and
 * NodeGroup.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Logic
{
    public class ElnerenCategory : IElnerenCategory
    {
        public string Name { get; set; }
        public string InfoType { get; set; }
        public string Value { get; set; }
        public string TemplateNodeId { get { return "elneren-si-c"; } }
        public INodeGroup NodeGroup { get; set; }

        public bool IsEqual(IElnerenCategory elnerenCtg )
        {
            return Name == elnerenCtg.Name && Value == elnerenCtg.Value;
        }
    }
}
