namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// A cluster, agent server or job type as listed in cluster management: its name, and the
    /// cluster id where the entry is a cluster.
    /// </summary>
    public class ClusterManagementModel
    {
        public string Name { get; set; }
        public string Id { get; set; }

        public ClusterManagementModel()
        {
        }

        public ClusterManagementModel(string name)
        {
            Name = name;
        }

        public ClusterManagementModel(string name, string id)
        {
            Name = name;
            Id = id;
        }
    }
}
