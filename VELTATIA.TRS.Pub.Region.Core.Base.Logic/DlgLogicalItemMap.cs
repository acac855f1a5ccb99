using System.Collections;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    /// <summary>
    /// Callback invoked for each item when mapping over the items of the LogicalTree
    /// </summary>
    /// <param name="node">An object implementing the ILogicalItem interface</param>
    /// <param name="parameters">User-defined object to maintain state</param>
    public delegate void DlgLogicalItemMap(ILogicalItem node, Hashtable parameters);
}
