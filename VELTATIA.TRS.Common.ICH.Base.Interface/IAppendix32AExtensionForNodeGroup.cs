using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.ICH.Base.Interface
{
    /// <summary>
    /// A 3.2.A appendix entry whose parent is an existing node group.
    /// </summary>
    public interface IAppendix32AExtensionForNodeGroup
    {
        INodeGroup ParentNodeGroup { get; set; }
        bool IsCompatible(IEctdTemplate template);
    }
}
