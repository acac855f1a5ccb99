/*
 * Regional section node that passes its only constructor's arguments straight to the core eCTD
 * Regional and adds the regional IRegional interface, with no new members.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Agents;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Agents
{
    public class Regional : eCTD.Core.Base.Agents.Regional, Region.Core.Base.Interface.Agents.IRegional
    {
        public Regional(ISubmissionBase submission, Common.Core.Interface.INodeGroup nodeGroup) : base(submission, nodeGroup)
        {
        }
    }
}
