using System.Collections.Generic;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// The agent servers known to the cluster manager, with the number of agent servers the
    /// licence allows (its "JobQueue" count, 0 when the licence has none).
    /// </summary>
    public class AgentServerModel
    {
        public List<ClusterManagementModel> AgentServers { get; set; }
        public int LicenseLimit { get; set; }

        public AgentServerModel()
        {
        }

        public AgentServerModel(List<ClusterManagementModel> agentServers, int licenseLimit)
        {
            AgentServers = agentServers;
            LicenseLimit = licenseLimit;
        }
    }
}
