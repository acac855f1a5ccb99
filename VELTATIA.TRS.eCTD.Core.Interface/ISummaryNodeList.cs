using System.Collections.Generic;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    /// <summary>
    /// The child nodes of a summary node.
    /// </summary>
    public interface ISummaryNodeList : IList<ISummaryNode>
    {
    }
}
