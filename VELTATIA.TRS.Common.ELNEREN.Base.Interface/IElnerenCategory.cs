/*
 * Contract for a category holding a name, an info type and a value, tied to a read-only template
 * node ID and a node group.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Interface
{
    public interface IElnerenCategory
    {
        string Name { get; set; }
        string InfoType { get; set; }
        string Value { get; set; }
        string TemplateNodeId { get; }
        INodeGroup NodeGroup { get; set; }
        bool IsEqual(IElnerenCategory elnerenCtg );
    }
}
