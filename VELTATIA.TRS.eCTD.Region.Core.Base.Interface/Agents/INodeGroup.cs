/*
 * Adds the core node group interface to the regional namespace, with no members.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Agents
{
    public interface INodeGroup : VELTATIA.TRS.eCTD.Core.Interface.Agents.INodeGroup
    {

    }
}
