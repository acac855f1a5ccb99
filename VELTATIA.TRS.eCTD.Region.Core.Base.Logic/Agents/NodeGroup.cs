/*
 * Region-level node group that inherits all its behaviour from the core eCTD NodeGroup and adds
 * the regional INodeGroup interface.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Agents;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Agents
{
    public class NodeGroup : eCTD.Core.Base.Agents.NodeGroup, Region.Core.Base.Interface.Agents.INodeGroup
    {
        /// <summary>
        /// Both constructors are protected, so only subclasses can create this type. This one
        /// attaches the group directly to a submission.
        /// </summary>
        protected NodeGroup(ISubmissionBase submission, Common.Core.Interface.INodeGroup nodeGroup) : base(submission, nodeGroup)
        {
        }

        /// <summary>
        /// Attaches the group under a parent node group instead of a submission.
        /// </summary>
        protected NodeGroup(eCTD.Core.Interface.Agents.INodeGroup parent, Common.Core.Interface.INodeGroup nodeGroup) : base(parent, nodeGroup)
        {
        }
    }
}
