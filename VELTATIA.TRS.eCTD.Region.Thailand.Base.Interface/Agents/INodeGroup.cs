/*
 * Declares a Thai regional node-group interface that adds no members of its own, so implementers
 * need only satisfy the inherited core regional node-group contract.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Agents;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Interface.Agents
{
    public interface INodeGroup : VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Agents.INodeGroup
    {

    }
}
