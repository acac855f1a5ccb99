/*
 * Reads and edits cluster configuration kept in a registry abstraction: each cluster is a subkey
 * of TrsClusters named by a GUID, agent machines are subkeys of Clustering Machines, and job types
 * come from a dictionary. Instances are shared per Name through a cache. Cluster lists, names, job
 * types and machine names are loaded lazily into fields that Refresh resets to null. Save writes
 * the registry and then clears the shared cache, so the next GetClusterManager builds a fresh
 * instance. License data is an encrypted "count|machine;machine" string stored as a value on the
 * TrsClusters key.
 */
namespace VELTATIA.TRS.Job.Logic.Clustering
{
	using System;
	using System.Collections;
	using System.Configuration;
	using System.Runtime.InteropServices;
	using VELTATIA.TRS.Cache;
	using VELTATIA.TRS.Common.Core.Interface;
	using VELTATIA.TRS.Common.Core.Logic;
	using VELTATIA.TRS.Common.Core.Logic.Helper;
	using VELTATIA.TRS.Common.Core.Utility;
	using VELTATIA.TRS.Common.Security.Cryptography;
	using VELTATIA.TRS.Common.Security.Interface;
	using VELTATIA.TRS.Common.Utility.Helper;
	using VELTATIA.TRS.Common.Win.Logic;
	using VELTATIA.TRS.Job.Interface;
	using global::Unity;
	using System.Linq;
	using System.Collections.Generic;
	public class ClusterManager : ICloneable
	{
		#region Fields
		/// <summary>
		/// These are lazy caches: null means not loaded yet or invalidated, and each getter reloads
		/// from the registry or dictionary on its next read.
		/// </summary>
		private string[] _clusterNames = null;
		private string[] _jobTypes = null;
		private string[] _machineNames = null;
		private ArrayList _clusters = null;
		/// <summary>
		/// Built from Name on first access and reused afterwards, so changing Name later does not
		/// switch registries.
		/// </summary>
		private IRegistry _registry = null;
		#endregion

		#region Injection Properties
		[Dependency]
		public System.Func<RegistryFactory> CreateRegistryFactory { get; set; }

		[Dependency]
		public Func<ICacheFactory> GetCacheFactory { get; set; }

		[Dependency]
		public Func<DictionaryFactory> GetDictionaryFactory { get; set; }

		[Dependency]
		public Func<ClusterManager> GetClusterManagerInstance { get; set; }
        #endregion
        [Dependency]
        public Lazy<ILicenseService> ServerLicenseService { get; set; }
        #region Public Properties
        public string Name { get; set; }
		#endregion

		#region Public Methods
		/// <summary>
		/// Looks up an instance by name in the cache for this type. On a miss it creates one
		/// through the injected factory, sets its Name and stores it, so callers using the same
		/// name share cached state until the cache is cleared.
		/// </summary>
		public ClusterManager GetClusterManager(string name)
		{
			var cache = GetCacheFactory().GetCacheManager(typeof(ClusterManager).FullName);
			var clusterManager = (ClusterManager)cache.GetData(name);
			if (clusterManager == null)
			{
				clusterManager = GetClusterManagerInstance();
				clusterManager.Name = name;
				cache.AddOrUpdate(name, clusterManager);
			}

			return clusterManager;
		}

		/// <summary>
		/// Returns false for an unknown id; otherwise returns true when this host's DNS name
		/// matches one of the cluster's machine names.
		/// </summary>
		public bool CanProcess(string clusterId)
		{
			var cluster = this.GetClusterById(clusterId);
			if (cluster == null)
				return false;
			return StringHelper.EqualsAny(new string[] { System.Net.Dns.GetHostName() }, cluster.MachineNames, true, true, true);
		}

		#endregion

		#region ICloneable Members
		/// <summary>
		/// The clone copies only Name; its lazy caches and registry start empty and load on demand.
		/// </summary>
		public object Clone()
		{
			var clone = GetClusterManagerInstance();
			clone.Name = this.Name;
            
			return clone;
		}

		#endregion

		#region Properties
		/// <summary>
		/// Built from Clusters on first read and reset by AddCluster, Delete, Refresh, and any
		/// cluster rename reported through OnNameChanged.
		/// </summary>
		public string[] ClusterNames
		{
			get
			{
				if (_clusterNames == null)
				{
					var allCluster = new ArrayList();

					foreach (var cluster in Clusters)
						allCluster.Add(cluster.Name);

					_clusterNames = allCluster.ToArray(typeof(string)) as string[];
				}

				return _clusterNames;
			}
		}

		private IRegistry Registry
		{
			get
			{
				if (_registry == null)
				{
					_registry = (IRegistry)(CreateRegistryFactory().CreateRegistry(this.Name) as ICloneable).Clone();
				}

				return _registry;
			}
		}

		public string[] JobTypes
		{
			get
			{
				if (_jobTypes == null)
				{
					Dictionary dictionary = GetDictionaryFactory().CreateDictionary(this.Name);
					_jobTypes = dictionary.GetNames("Job Types");
				}

				return _jobTypes;
			}
		}

		/// <summary>
		/// Shares the _machineNames cache with GetMachineNameByCluster, so resetting it affects
		/// both.
		/// </summary>
		public string[] MachineNames
		{
			get
			{
				if (_machineNames == null)
				{
					IRegistryKey subKey = Registry.System.CreateSubKey("Clustering Machines");
					_machineNames = subKey.GetSubKeyNames();
				}

				return _machineNames;
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Does nothing when the registry was never accessed. After saving, Refresh drops every
		/// lazy list, and clearing the cache removes all cached instances, not only this one.
		/// </summary>
		public void Save()
		{
			if (_registry == null)
				return;

			Registry.Save();
			Refresh();
			this.GetCacheFactory().GetCacheManager(typeof(ClusterManager).FullName).ClearCache();
		}

		public bool Contains(string clusterName)
		{
			return StringHelper.EqualsAny(new string[] { clusterName }, ClusterNames, true, true, true);
		}

		/// <summary>
		/// Rejects names that fail Cluster Name validation, then creates a GUID-named subkey. The
		/// new cluster joins the loaded list only if one is loaded; otherwise the next read of
		/// Clusters picks it up from the registry. Subscribing before the Name assignment means any
		/// NameChanged raised by that assignment is handled.
		/// </summary>
		public ICluster AddCluster(string clusterName)
		{
			ValidationResults result = new ValidationHelper().Validate(clusterName, new string[] { "Cluster Name" });
			if (!result.IsValid)
				throw new Exception("Invalid name");

			IRegistryKey clustersKey = Registry.System.OpenSubKey("TrsClusters", false);
			IRegistryKey registryKey = clustersKey.CreateSubKey(Guid.NewGuid().ToString());
			Cluster cluster = new Cluster(registryKey);
			cluster.NameChanged += new EventHandler(OnNameChanged);
			cluster.Name = clusterName;
			if (_clusters != null)
				_clusters.Add(cluster);
			_clusterNames = null;
			return cluster;
		}

		/// <summary>
		/// The finally block drops the cluster caches even when the name is unknown or the deletion
		/// throws, so the next read reloads from the registry. Nothing is saved here.
		/// </summary>
		public void Delete(string name)
		{
			try
			{
				var cluster = GetCluster(name);
				if (cluster == null)
				{
					return;
				}

				var clusterKey = Registry.System.OpenSubKey("TrsClusters", false);
				clusterKey.DeleteSubKeyTree(cluster.Id);
			}
			finally
			{
				_clusters = null;
				_clusterNames = null;
			}
		}

		public ICluster GetCluster(string clusterName)
		{
			foreach (var cluster in Clusters)
			{
				if (StringHelper.Equals(cluster.Name, clusterName, true, true, true))
					return cluster;
			}

			return null;
		}

		public ICluster GetClusterById(string id)
		{
			foreach (var cluster in Clusters)
			{
				if (StringHelper.Equals(cluster.Id, id, true, true, true))
					return cluster;
			}

			return null;
		}

		/// <summary>
		/// Throws when TrsClusters is missing. Each call returns a new array over the cached list,
		/// and every Cluster built here is wired to OnNameChanged.
		/// </summary>
		public ICluster[] Clusters
		{
			get
			{
				if (_clusters == null)
				{
					ArrayList clusters = new ArrayList();
					IRegistryKey clustersKey = Registry.System.OpenSubKey("TrsClusters", false);
					if (clustersKey == null) throw new Exception("\n Cluster Configuration hasn't setup correctly.\n Please contact Administrator!");
					IRegistryKey[] childKeys = clustersKey.GetSubKeys();
					foreach (var childKey in childKeys)
					{
						Cluster cluster = new Cluster(childKey);
						cluster.NameChanged += new EventHandler(OnNameChanged);
						clusters.Add(cluster);
					}

					_clusters = clusters;
				}

				return _clusters.ToArray(typeof(Cluster)) as ICluster[];
			}
		}
		/// <summary>
		/// Job type matching uses ArrayList.Contains, an ordinal case-sensitive comparison, unlike
		/// the name lookups. For example, a cluster with job types {"Compile"} is listed for
		/// "Compile" but not for "compile".
		/// </summary>
		public string[] GetClusterNames(string jobType)
		{
			var names = new ArrayList();

			foreach (var cluster in Clusters)
			{
				if (new ArrayList(cluster.JobTypes).Contains(jobType))
				{
					names.Add(cluster.Name);
				}
			}

			return names.ToArray(typeof(string)) as string[];
		}

		/// <summary>
		/// Throws on an invalid name and on a machine that is already present. It does not save, so
		/// callers must call Save afterwards.
		/// </summary>
		public void AddMachineName(string machineName)
		{
			var validResult = new ValidationHelper().Validate(machineName, new string[] { "Machine Name" });

			if (!validResult.IsValid)
				throw new Exception("Invalid name");

			var machineKey = Registry.System.CreateSubKey("Clustering Machines");

			IRegistryKey subKey = machineKey.OpenSubKey(machineName, false);
			if (subKey == null)
			{
				machineKey.CreateSubKey(machineName);
				_machineNames = null;
			}
            else
            {
				throw new Exception("Duplicated");
			}
		}

		/// <summary>
		/// Removes the machine from each cluster before removing its key, so no cluster keeps a
		/// reference to a deleted machine. It does not save.
		/// </summary>
		public void DeleteMachineName(string machineName)
		{
			foreach (var cluster in Clusters)
			{
				cluster.DeleteMachineName(machineName);
			}

			var machineKey = Registry.System.CreateSubKey("Clustering Machines");
			machineKey.DeleteSubKeyTree(machineName);

			_machineNames = null;
		}

        /// <summary>
        /// Clears caches first so the duplicate check sees current data, then adds the machine,
        /// saves, and rewrites the license value with the new machine list. A duplicate throws
        /// before anything is saved.
        /// </summary>
        public bool AddMachineNameToDB(string machineName)
        {
            ClearCach();
            var validResult = new ValidationHelper().Validate(machineName, new string[] { "Machine Name" });

            if (!validResult.IsValid)
                throw new Exception("Invalid name");

            var machineKey = Registry.System.CreateSubKey("Clustering Machines");

            IRegistryKey subKey = machineKey.OpenSubKey(machineName, false);
            if (subKey == null)
            {
                machineKey.CreateSubKey(machineName);
                _machineNames = null;
            }
            else
            {
                throw new Exception("Duplicated");
            }
            this.Save();
            UpdateLicenseInformation();

            return true;
        }
        /// <summary>
        /// Works like DeleteMachineName, but also saves and then rewrites the license machine list.
        /// </summary>
        public bool DeleteMachineToDB(string machineName)
        {
            ClearCach();
            foreach (var cluster in Clusters)
            {
                cluster.DeleteMachineName(machineName);
            }

            var machineKey = Registry.System.CreateSubKey("Clustering Machines");
            machineKey.DeleteSubKeyTree(machineName);

            _machineNames = null;
            this.Save();
            UpdateLicenseInformation();
            return true;
        }

        /// <summary>
        /// Refreshes before clearing the shared cache, and returns true in every case.
        /// </summary>
        public bool ClearCach()
        {
            Refresh();
            this.GetCacheFactory().GetCacheManager(typeof(ClusterManager).FullName).ClearCache();
            return true;
        }
        public string[] GetMachineNameByCluster
        {
            get
            {
                if (_machineNames == null)
                {
                    IRegistryKey subKey = Registry.System.CreateSubKey("Clustering Machines");
                    _machineNames = subKey.GetSubKeyNames();
                }

                return _machineNames;
            }
        }
        /// <summary>
        /// Returns false without changes when the name is unknown. Otherwise it deletes the
        /// cluster's subkey and saves, which also resets the cached lists.
        /// </summary>
        public bool DeleteClusterToDB(string name)
        {
            ClearCach();

            ICluster clusterem = GetCluster(name);
            if (clusterem == null)
            {
                return false;
            }
            var clusterKey = Registry.System.OpenSubKey("TrsClusters", false);
            clusterKey.DeleteSubKeyTree(clusterem.Id);

            this.Save();
            return true;
        }
        /// <summary>
        /// Returns the count before the first '|' of the decrypted license value, or 0 when the
        /// value is absent or anything fails. For example, a decrypted "5|A;B" gives 5. Setting
        /// Name only affects which registry is used if none has been built yet.
        /// </summary>
        public int GetMaxAgentServer()
        {
            try
            {
                Name = "LicenseInformation";
                IRegistryKey clustersKey = Registry.System.OpenSubKey("TrsClusters", false);
                object value = clustersKey.GetValue("LicenseInformation");
                if (value == null)
                {
                    return 0;
                }
                IEncodeString licenseVal = CryptographyProvider.InitializeFactories().ExecuteCreation(VELTATIA.TRS.Common.Security.Interface.CryptographyAlgorithm.TripleDes, value.ToString(), true);
                var decryptedVal = licenseVal.DecryptValue;
                var arrval = decryptedVal.Split('|');
                if (arrval.Length == 0)
                {
                    return 0;
                }
                return Convert.ToInt32(arrval[0]);
            }
            catch { return 0; }
        }
        /// <summary>
        /// Counts the subkeys of Clustering Machines; any failure yields 0.
        /// </summary>
        public int GetCurrentAgentServer()
        {
            try
            {
                Name = "LicenseInformation";
                IRegistryKey clustersKey = Registry.System.OpenSubKey("Clustering Machines", false);
                var val = clustersKey.GetSubKeyNames();
                return val.Length;
            }
            catch { return 0; }
        }
        /// <summary>
        /// Keeps the stored license count and replaces the machine list with the current Clustering
        /// Machines subkeys, then encrypts, writes and saves. For example, count 3 with machines A
        /// and B stores the encrypted form of "3|A;B". Any failure is rethrown as one generic
        /// exception that does not carry the original error.
        /// </summary>
        public void UpdateLicenseInformation()
        {
            Name = "LicenseInformation";

            try
            {
                int numberofLicense = 0;
                IRegistryKey clustersKey = Registry.System.OpenSubKey("TrsClusters", false);
                object value = clustersKey.GetValue("LicenseInformation");
                if (value == null)
                {
                    numberofLicense = 0;
                }
                IEncodeString licenseVal = CryptographyProvider.InitializeFactories().ExecuteCreation(VELTATIA.TRS.Common.Security.Interface.CryptographyAlgorithm.TripleDes, value.ToString(), true);
                var decryptedVal = licenseVal.DecryptValue;
                var arrval = decryptedVal.Split('|');
                if (arrval.Length != 0)
                {
                    numberofLicense = Convert.ToInt32(arrval[0]);
                }
                IRegistryKey registryKey = Registry.System.OpenSubKey("Clustering Machines", false);
                var values = registryKey.GetSubKeyNames();

                var serverlist = string.Join(";", values);
                value = string.Format("{0}|{1}", numberofLicense.ToString(), serverlist);
                licenseVal = CryptographyProvider.InitializeFactories().ExecuteCreation(VELTATIA.TRS.Common.Security.Interface.CryptographyAlgorithm.TripleDes, value.ToString(), false);

                clustersKey.SetValue("LicenseInformation", licenseVal.EncryptValue);
                Registry.Save();
            }
            catch
            {
                throw new Exception("Cannot update License Information");
            }
        }
        /// <summary>
        /// Uses the stored value only for its machine list; the allowed count comes from the
        /// license service. A null count returns true, and more listed machines than allowed
        /// returns false. Otherwise the server must appear in the list, ignoring case. For example,
        /// "2|A;B;C" with 2 licenses fails for every server. Any exception, such as one from a
        /// value without '|', returns false.
        /// </summary>
        public bool CheckLicenseForServerValid(string serverName)
        {
            try
            {
                Name = "LicenseInformation";
                IRegistryKey clustersKey = Registry.System.OpenSubKey("TrsClusters", false);
                object value = clustersKey.GetValue("LicenseInformation");
                if (value == null)
                {
                    return false;
                }
                IEncodeString licenseVal = CryptographyProvider.InitializeFactories().ExecuteCreation(VELTATIA.TRS.Common.Security.Interface.CryptographyAlgorithm.TripleDes, value.ToString(), true);
                var decryptedVal = licenseVal.DecryptValue;
                var arrval = decryptedVal.Split('|');
                var serverlist = arrval[1].Split(';');
                var numberOfLicense = (ServerLicenseService.Value as LicenseService).GetNumberOfLicense("JobQueue", "NumberOfLicense");
                if (numberOfLicense == null)
                {
                    //Evaluation Mode
                    return true;
                }
                if (numberOfLicense < serverlist.Length)
                {
                    //Server license more than allowed
                    return false;
                }
                if(serverlist.Any(server => server.Equals(serverName, StringComparison.OrdinalIgnoreCase)))
                    return true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Drops every lazy list and refreshes the registry, creating it from Name first if it does
        /// not exist yet.
        /// </summary>
        public void Refresh()
        {
            _clusterNames = null;
            _clusters = null;
            _jobTypes = null;
            _machineNames = null;

            Registry.Refresh();
        }
		#endregion

		#region Private Methods
		/// <summary>
		/// Only the name list depends on cluster names, so only it is reset.
		/// </summary>
		private void OnNameChanged(object sender, EventArgs e)
		{
			_clusterNames = null;
		}

        #endregion
    }
}
