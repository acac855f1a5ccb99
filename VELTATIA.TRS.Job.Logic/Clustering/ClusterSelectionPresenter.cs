/*
 * Backs a cluster selection view for a job. It lists the clusters that support the job's type,
 * restores the user's preferred clusters, and writes the chosen clusters into the job's Clustering
 * property. Load fills ClusterNames and SelectedClusters, raising their change events for the
 * view, and Close stores the job's current choice back as the preferred list. Cluster lookups go
 * through the cached ClusterManager for Name.
 */
namespace VELTATIA.TRS.Job.Logic.Clustering
{
	using System;
	using System.Collections;
	using System.Reflection;

	using VELTATIA.TRS.Common.Core.Interface;
	using VELTATIA.TRS.Common.Core.Logic;
	using VELTATIA.TRS.Common.Data.Interface;
	using VELTATIA.TRS.Common.Logging.Timer;
	using VELTATIA.TRS.Job.Interface;

	using log4net;
	using global::Unity;
    using System.Linq;

    public class ClusterSelectionPresenter
	{
		#region Fields
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Must be set before Load, AddCluster or Close; its Property supplies the job type and the
		/// Clustering subkey.
		/// </summary>
		public IJobOptions JobOptions = null;
		private object[] clusterNames = new object[0];
		private string[] selectedClusters = new string[0];
		#endregion

		#region Injection Properties
		[Dependency]
		public System.Func<RegistryFactory> CreateRegistryFactory { get; set; }

		[Dependency]
		public Func<ClusterManager> GetClusterManager { get; set; }

		public string Name { get; set; }
		#endregion

		#region Presenter Methods
		/// <summary>
		/// Sorts the cluster names for display. LeafCompile falls back to the Compile preferences
		/// when its own key is missing or empty. Only the first preferred cluster is added to the
		/// job, and a failure there is logged rather than thrown.
		/// </summary>
		public void Load(object sender, System.EventArgs e)
		{
			ClusterManager clusterManager = GetClusterManager().GetClusterManager(Name);

			string jobType = Convert.ToString(JobOptions.Property?.GetValue("Job Type"));
			ArrayList temp = new ArrayList(clusterManager.GetClusterNames(jobType));
			temp.Sort();
			ClusterNames = temp.ToArray();

			IRegistry registry = CreateRegistryFactory().CreateRegistry(Name);
			IRegistryKey key = registry.CurrentUser.OpenSubKey(string.Format(@"Preferred Clusters\{0}", jobType), false);
			//special case for LeafCompile if Compile is called initially due to Job type is Leaf Compile 
			//only due to old IO compile
			if (string.Compare(jobType, "LeafCompile", true) == 0)
			{
				if (key == null || key.ValueCount == 0)
				{
					key = registry.CurrentUser.OpenSubKey(@"Preferred Clusters\Compile", false);
				}
			}
			if (key != null)
			{

				SelectedClusters = key.GetValueNames();

				try
				{
					if (SelectedClusters.Length > 0)
					{
						AddCluster(SelectedClusters[0]);
					}
				}
				catch (Exception ex)
				{
					Log.Error("Unable to add preferred cluster due to " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Throws for an unknown name. Otherwise it stores a value named after the cluster with the
		/// cluster's id as data, so adding the same cluster again overwrites it.
		/// </summary>
		public void AddCluster(string clusterName)
		{
			ClusterManager clusterManager = GetClusterManager().GetClusterManager(Name);
			ICluster cluster = clusterManager.GetCluster(clusterName);

			if (cluster == null)
			{
				throw new Exception("Invalid cluster name");
			}
		
			IProperty clusteringProperty = JobOptions.Property?.CreateSubKey("Clustering");
			clusteringProperty.SetValue(cluster.Name, cluster.Id);
		}

		public string GetClusterID(string clusterName)
		{
			ClusterManager clusterManager = GetClusterManager().GetClusterManager(Name);
			ICluster cluster = clusterManager.GetCluster(clusterName);

			if (cluster == null)
			{
				throw new Exception("Invalid cluster name");
			}

			return cluster.Id;
		}

		/// <summary>
		/// Does nothing when the job has no Clustering key.
		/// </summary>
		public void DeleteCluster(string name)
		{
			var clusteringProperty = JobOptions.Property?.OpenSubKey("Clustering");
			if (clusteringProperty == null)
				return;
			clusteringProperty.DeleteValue(name);
		}

		/// <summary>
		/// Clearing the preferred values first makes the saved list match the job's Clustering
		/// values exactly, dropping clusters the user removed. Only value names are kept, with null
		/// data.
		/// </summary>
		public void Close()
		{
			string jobType = Convert.ToString(JobOptions.Property?.GetValue("Job Type"));
			IRegistry registry = CreateRegistryFactory().CreateRegistry(Name);
			IRegistryKey preferredClusterKey = registry.CurrentUser.CreateSubKey(string.Format(@"Preferred Clusters\{0}", jobType));
			preferredClusterKey.DeleteAllValues();

			IProperty clusteringProperty = JobOptions.Property?.CreateSubKey("Clustering");
			foreach (var name in clusteringProperty.GetValueNames())
			{
				preferredClusterKey.SetValue(name, null);
			}

			registry.Save();
		}
		#endregion
		public event EventHandler ClusterNamesChanged;
		public object[] ClusterNames
		{
			get
			{
				return this.clusterNames;
			}
			set
			{
				// Compares references, so assigning the same array instance raises no event, while
				// a new array with equal contents does.
				if (value == this.clusterNames)
				{
					return;
				}

				this.clusterNames = value;

				EventHandler handler = this.ClusterNamesChanged;
				if (handler != null)
				{
					handler(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler SelectedClustersChanged;
		public string[] SelectedClusters
		{
			get
			{
				return this.selectedClusters;
			}
			set
			{
				// Uses the same reference check as ClusterNames.
				if (value == this.selectedClusters)
				{
					return;
				}

				this.selectedClusters = value;

				EventHandler handler = this.SelectedClustersChanged;
				if (handler != null)
				{
					handler(this, EventArgs.Empty);
				}
			}
		}
	}
}
