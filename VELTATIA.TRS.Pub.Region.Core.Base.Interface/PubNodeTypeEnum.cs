using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    /// <summary>
    /// Node types as stored in the Type column of a publication node row, which holds the node's
    /// NodeType number.
    /// </summary>
    public enum PubNodeTypeEnum : long
    {
        DocumentNode = (long)NodeType.DocumentNode,
        OutlineNode = (long)NodeType.OutlineNode
    }
}
