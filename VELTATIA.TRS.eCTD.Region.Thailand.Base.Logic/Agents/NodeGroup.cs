/*
 * Gives the Thailand region a node group agent that reuses the region core node group unchanged
 * and adds the Thailand node group interface.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Agents;
using VELTATIA.TRS.eCTD.Region.Thailand.Base.Interface.Agents;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic.Agents
{
    /// <summary>
    /// Both constructors are protected, so only subclasses can create it; each passes its arguments
    /// straight to the base, taking either a submission or a parent node group along with the
    /// common node group.
    /// </summary>
    public class NodeGroup : Core.Base.Logic.Agents.NodeGroup, VELTATIA.TRS.eCTD.Region.Thailand.Base.Interface.Agents.INodeGroup
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="submission"></param>
        /// <param name="nodeGroup"></param>
        protected NodeGroup(ISubmissionBase submission, VELTATIA.TRS.Common.Core.Interface.INodeGroup nodeGroup) : base(submission, nodeGroup) { }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="nodeGroup"></param>
        protected NodeGroup(VELTATIA.TRS.eCTD.Core.Interface.Agents.INodeGroup parent, VELTATIA.TRS.Common.Core.Interface.INodeGroup nodeGroup) : base(parent, nodeGroup) { }
    }
}
