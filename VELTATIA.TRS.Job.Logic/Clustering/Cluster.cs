namespace VELTATIA.TRS.Job.Logic.Clustering
{
    using System;

    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Core.Logic.Helper;
    using VELTATIA.TRS.Job.Interface;

    /// <summary>
    /// Represents a cluster configuration.
    /// </summary>
    public class Cluster : ICluster
    {
        private readonly IRegistryKey _clusterKey = null;

        /// <summary>
        /// Creates a new Cluster.
        /// </summary>
        /// <param name="clusterKey">The cluster registry key of the product's workflow clusters</param>
        internal Cluster(IRegistryKey clusterKey)
        {
            // Every member reads the key, so a null key is rejected up front.
            if (clusterKey == null) { throw new ArgumentNullException("clusterKey"); }
            this._clusterKey = clusterKey;
        }

        /// <summary>
        /// The unique cluster id, which cannot be changed.
        /// </summary>
        public string Id
        {
            get
            {
                // The id is the registry key name, so it can't be changed through this class.
                return this._clusterKey.Name;
            }
        }

        /// <summary>
        /// Raised when the cluster name was changed.
        /// </summary>
        public event EventHandler NameChanged;

        /// <summary>
        /// The cluster name.
        /// </summary>
        /// <exception cref="Exception">If name is not valid (cannot be empty or null etc)</exception>
        public string Name
        {
            get
            {
                return Convert.ToString(_clusterKey.GetValue("Name"));
            }

            set
            {
                // The name is checked first; an invalid name throws before anything is written,
                // and NameChanged is raised only after a successful write.
                if (!new ValidationHelper().Validate(value, "Cluster Name").IsValid)
                {
                    throw new Exception("Invalid name");
                }
                _clusterKey.SetValue("Name", value);
                this.NameChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Supported job types for this cluster.
        /// </summary>
        public string[] JobTypes
        {
            get
            {
                IRegistryKey k = _clusterKey.OpenSubKey("Job Types", false);
                // A missing subkey reads as an empty list. Each job type is stored as a value
                // name, not as data.
                return k == null ? new string[] { } : k.GetValueNames();
            }
            set
            {
                IRegistryKey k = _clusterKey.CreateSubKey("Job Types");
                // Setting replaces the whole list: old values are cleared and the subkey is
                // created if needed. A null array throws after the clear.
                k.DeleteAllValues();
                foreach (string jobType in value)
                {
                    k.SetValue(jobType, null);
                }
            }
        }

        /// <summary>
        /// Supported machine names on this cluster.
        /// </summary>
        public string[] MachineNames
        {
            get
            {
                IRegistryKey k = _clusterKey.OpenSubKey("Machine Names", false);
                // The same rules as JobTypes: names are value names, and a missing subkey gives an
                // empty list.
                return k == null ? new string[] { } : k.GetValueNames();
            }
            set
            {
                IRegistryKey k = _clusterKey.CreateSubKey("Machine Names");
                k.DeleteAllValues();
                foreach (string machineName in value)
                {
                    k.SetValue(machineName, null);
                }
            }
        }

        /// <summary>
        /// Add a job type to the cluster.
        /// </summary>
        /// <param name="jobType">Job type to add</param>
        public void AddJobType(string jobType)
        {
            IRegistryKey k = _clusterKey.CreateSubKey("Job Types");
            k.SetValue(jobType, null);
        }

        /// <summary>
        /// Delete a job type from the cluster.
        /// </summary>
        /// <param name="jobType">Job type to remove</param>
        public void DeleteJobType(string jobType)
        {
            var k = _clusterKey.OpenSubKey("Job Types", false);
            // If the subkey does not exist there is nothing to delete. The key is opened with the
            // writable flag false while a value is deleted.
            if (k == null) { return; }
            k.DeleteValue(jobType);
        }

        /// <summary>
        /// Adds new machine name to cluster.
        /// </summary>
        /// <param name="machineName">Machine name to add</param>
        public void AddMachineName(string machineName)
        {
            IRegistryKey k = _clusterKey.CreateSubKey("Machine Names");
            k.SetValue(machineName, null);
        }

        /// <summary>
        /// Deletes machine name.
        /// </summary>
        /// <param name="machineName">Machine name to delete</param>
        public void DeleteMachineName(string machineName)
        {
            var k = _clusterKey.OpenSubKey("Machine Names", false);
            if (k == null) { return; }
            k.DeleteValue(machineName);
        }
    }
}
