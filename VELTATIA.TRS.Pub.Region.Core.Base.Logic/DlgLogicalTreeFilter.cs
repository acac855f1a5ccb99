using System.Collections;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    /// <summary>
    /// Callback for the RecordExchange.Logic.LogicalTree.Filter method - which allows the user to remove specific items from the LogicalTree
    /// </summary>
    /// <param name="node">An object implementing the ILogicalTreeNode interface</param>
    /// <param name="include">Whether the treenode should be included or not - the value is based on the evaluation of each parent node's delegate, or is true by default.</param>
    /// <param name="parameters">User-defined object to maintain state</param>
    public delegate bool DlgLogicalTreeFilter(ILogicalTreeNode node, bool include, Hashtable parameters);
}
