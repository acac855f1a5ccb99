namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// Request body of cluster management: a cluster and agent server pair, or a cluster's old and
    /// new names for a rename.
    /// </summary>
    public class ClusterAgentServerModel
    {
        public string ClusterName { get; set; }
        public string AgentServerName { get; set; }
        public string ClusterNameOld { get; set; }
        public string ClusterNameNew { get; set; }
    }
}
