using System.Collections;

using VELTATIA.TRS.Pub.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    /// <summary>
    /// Represents an overrideable callback for a given RecordExchange.LogicalTree.Flatten method invocation.  The callback is invoked internally.
    /// </summary>
    /// <param name="node">An object implementing the ILogicalTreeNode interface</param>
    /// <param name="parameters">Currently undefined - use to maintain a setting over callbacks as the tree is iterated - ie a user defined object to be filled with information about a specific node type</param>
    public delegate bool DlgLogicalTreeFlatten(ILogicalTreeNode node, Hashtable parameters);
}
