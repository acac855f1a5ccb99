/*
 * Connects an IClusterView's events to edits made on a ClusterManager clone taken in Intialize,
 * which must run first because it attaches every handler. Each event passes its name as the
 * sender, cast to string. Cluster adds, renames and deletes and machine list changes go through
 * the manager. Job type and machine selections act on the cluster picked by the last
 * ClusterChanged, held in _cluster. Registry edits stay on the clone until OnSave calls Save, and
 * OnReset throws them away by cloning again.
 */
namespace VELTATIA.TRS.Job.Logic.Clustering
{
	using System;

	using VELTATIA.TRS.Common.AuditTrail.Base;
	using VELTATIA.TRS.Common.Core.Interface;
	using VELTATIA.TRS.Common.Data.Interface;
	using VELTATIA.TRS.Common.Logging.Interface;
	using VELTATIA.TRS.Common.Logging.LogEntry;
	using VELTATIA.TRS.Job.Interface;
	using global::Unity;

	/// <summary>
	/// Binds a cluster editing view to a private clone of the shared ClusterManager, so edits reach
	/// the shared data only on Save.
	/// </summary>
	public class ClusterPresenter
	{
		#region Fields
		private IClusterView _view = null;
		private string _name = null;
		private ClusterManager _clusterManager = null;
		/// <summary>
		/// Set by OnClusterChanged and cleared by OnLoad; it is null until a cluster is picked or
		/// when the picked name matched no cluster.
		/// </summary>
		private ICluster _cluster = null;
		private IServiceHelper _serviceHelper = null;
		#endregion
		/// <summary>
		/// A new audit logger is created on each read, so Save and Clear each act on a fresh
		/// logger.
		/// </summary>
		private ITrsLogger _log
		{
			get
			{
				var logger = this.CreateAuditLogger();
				// GetCurrentMethod here returns this getter, so DeclaringType is ClusterPresenter
				// and the logger is initialized for this class.
				logger.Initialize(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
				return logger;
			}
		}

		#region Injection Properties
		[Dependency]
		public Func<ClusterManager> GetClusterManager { get; set; }

		[Dependency]
		public Func<AuditLogger> CreateAuditLogger { get; set; }

		[Dependency]
		public Func<IServiceHelper> GetServiceHelper { get; set; }

		protected IServiceHelper ServiceHelper
		{
			get
			{
				// The helper is resolved once and reused; without an injected factory the property
				// returns null.
				if (_serviceHelper == null && GetServiceHelper != null)
				{
					_serviceHelper = GetServiceHelper();
				}

				return _serviceHelper;
			}
		}
		#endregion

		#region Public Methods
		public void Intialize(IClusterView view, string name)
		{
			if (view == null)
			{
				throw new ArgumentNullException("view");
			}

			this._name = name;
			// Working on a clone keeps other users of the shared manager unaffected until Save
			// clears the cache.
			_clusterManager = GetClusterManager().GetClusterManager(this._name).Clone() as ClusterManager;

			_view = view;
			_view.Load += new EventHandler(OnLoad);
			_view.Save += new EventHandler(OnSave);
			_view.Reset += new EventHandler(OnReset);
			_view.ClusterAdding += new EventHandler(OnClusterAdding);
			_view.ClusterRenaming += new EventHandler(OnClusterRenaming);
			_view.ClusterDeleted += new EventHandler(OnClusterDeleted);
			_view.ClusterChanged += new EventHandler(OnClusterChanged);
			_view.JobTypeSelected += new EventHandler(OnJobTypeSelected);
			_view.JobTypeUnselected += new EventHandler(OnJobTypeUnselected);
			_view.MachineNameSelected += new EventHandler(OnMachineNameSelected);
			_view.MachineNameUnselected += new EventHandler(OnMachineNameUnselected);
			_view.MachineNameAdding += new EventHandler(OnMachineNameAdding);
			_view.MachineNameDeleting += new EventHandler(OnMachineNameDeleting);
		}
		#endregion

		#region Private Methods
		private void OnLoad(object sender, EventArgs e)
		{
			try
			{
				// These lazy lists are read from the clone; after Save or Reset their caches are
				// empty, so they are reread from the registry.
				_view.AddClusters(_clusterManager.ClusterNames);
				_view.AddJobTypes(_clusterManager.JobTypes);
				_view.AddMachineNames(_clusterManager.MachineNames);
			}
			catch
			{

			}
			// The selected cluster is cleared after every load, so rename and job type events need
			// a new selection first.
			_cluster = null;
		}

		private void OnSave(object sender, EventArgs e)
		{
            _clusterManager.Save();
            _log.Save();
            // Reloading after save refills the view from the freshly saved registry.
            OnLoad(this, EventArgs.Empty);
		}

		private void OnClusterAdding(object sender, EventArgs e)
		{
			var name = sender as string;

			// The duplicate check is made here because AddCluster validates only the name itself,
			// so without it a repeated name would create a second GUID key.
			if (_clusterManager.Contains(name))
			{
				throw new Exception("Duplicate Name");
			}

			var newCluster = _clusterManager.AddCluster(name);

			// The new cluster takes whatever job types and machines are selected in the view at
			// the time it is added.
			newCluster.JobTypes = _view.SelectedJobTypes;
			newCluster.MachineNames = _view.SelectedMachineNames;

			_view.AddCluster(name);
			// Audit entries carry the logged-in user's id, the cluster binder and a message key
			// whose trailing number matches the arguments that follow, e.g. Added.1 with one name
			// and Renamed.2 with old and new names.
			this.ServiceHelper.AuditTrailService.Audit(new TrsHistory(this.ServiceHelper.LoginService.User.ID, (int)AuditBinder.Cluster, "AuditTrail.Cluster.Added.1", name));
		}

		private void OnClusterRenaming(object sender, EventArgs e)
		{
			if (_cluster == null)
			{
				throw new InvalidOperationException();
			}

			// The old name is read before the rename so the audit entry can record both names.
			string oldName = _cluster.Name;

			var newName = sender as string;

			if (_clusterManager.Contains(newName))
			{
				throw new Exception("Duplicated name");
			}

			// The rename changes only the clone's data, and the renamed cluster stays selected in
			// _cluster for later job type and machine events.
			_cluster.Name = newName;

			_view.RenameCluster(newName);
			this.ServiceHelper.AuditTrailService.Audit(new TrsHistory(this.ServiceHelper.LoginService.User.ID, (int)AuditBinder.Cluster, "AuditTrail.Cluster.Renamed.2", oldName, newName));
		}

		private void OnClusterDeleted(object sender, EventArgs e)
		{

			var name = sender as string;
			// Delete returns quietly when no cluster has this name, and the view removal and audit
			// entry still follow.
			_clusterManager.Delete(name);
			_view.DeleteCluster(name);
			this.ServiceHelper.AuditTrailService.Audit(new TrsHistory(this.ServiceHelper.LoginService.User.ID, (int)AuditBinder.Cluster, "AuditTrail.Cluster.Deleted.1", name));
		}

		private void OnReset(object sender, EventArgs e)
		{
			// Reset drops all unsaved edits by taking a fresh clone of the shared manager.
			_clusterManager = GetClusterManager().GetClusterManager(this._name).Clone() as ClusterManager;
			_log.Clear();
			OnLoad(this, EventArgs.Empty);
		}

		private void OnClusterChanged(object sender, EventArgs e)
		{
			// An unknown name leaves _cluster null and the view's current selections unchanged.
			_cluster = _clusterManager.GetCluster(sender as string);

			if (_cluster == null)
				return;

			// The view's checked job types and machines are replaced by the chosen cluster's own
			// lists.
			_view.SelectedJobTypes = _cluster.JobTypes;
			_view.SelectedMachineNames = _cluster.MachineNames;
		}

		private void OnJobTypeSelected(object sender, EventArgs e)
		{
			var jobType = sender as string;

			// A cluster must have been chosen through ClusterChanged first; with none chosen this
			// throws.
			_cluster.AddJobType(jobType);

			this.ServiceHelper.AuditTrailService.Audit(new TrsHistory(this.ServiceHelper.LoginService.User.ID, (int)AuditBinder.Cluster, "AuditTrail.Cluster.JobTypeAdded.2", _cluster.Name, jobType));
		}

		private void OnJobTypeUnselected(object sender, EventArgs e)
		{
			var jobType = sender as string;

			_cluster.DeleteJobType(jobType);

			this.ServiceHelper.AuditTrailService.Audit(new TrsHistory(this.ServiceHelper.LoginService.User.ID, (int)AuditBinder.Cluster, "AuditTrail.Cluster.JobTypeDeleted.2", _cluster.Name, jobType));
		}

		private void OnMachineNameSelected(object sender, EventArgs e)
		{
			var machineName = sender as string;
			// Machine selections change only the selected cluster, not the manager-wide machine
			// list.
			_cluster.AddMachineName(machineName);

			this.ServiceHelper.AuditTrailService.Audit(new TrsHistory(this.ServiceHelper.LoginService.User.ID, (int)AuditBinder.Cluster, "AuditTrail.Cluster.MachineNameAdded.2", _cluster.Name, machineName));

		}

		private void OnMachineNameUnselected(object sender, EventArgs e)
		{
			var machineName = sender as string;
			_cluster.DeleteMachineName(machineName);

			this.ServiceHelper.AuditTrailService.Audit(new TrsHistory(this.ServiceHelper.LoginService.User.ID, (int)AuditBinder.Cluster, "AuditTrail.Cluster.MachineNameDeleted.2", _cluster.Name, machineName));
		}

		private void OnMachineNameAdding(object sender, EventArgs e)
		{
			var machineName = sender as string;
			// AddMachineName throws on an invalid or duplicated name, so the view and the audit
			// trail are updated only after it succeeds.
			_clusterManager.AddMachineName(sender as string);

			_view.AddMachineName(machineName);
			this.ServiceHelper.AuditTrailService.Audit(new TrsHistory(this.ServiceHelper.LoginService.User.ID, (int)AuditBinder.Cluster, "AuditTrail.Cluster.MachineNameAdded.1", machineName));
		}

		private void OnMachineNameDeleting(object sender, EventArgs e)
		{
			var machineName = sender as string;
			// Removal from each cluster happens inside DeleteMachineName, so the view needs only
			// to drop the name from its machine list.
			_clusterManager.DeleteMachineName(sender as string);
			_view.DeleteMachineName(machineName);
			this.ServiceHelper.AuditTrailService.Audit(new TrsHistory(this.ServiceHelper.LoginService.User.ID, (int)AuditBinder.Cluster, "AuditTrail.Cluster.MachineNameDeleted.1", machineName));
		}
		#endregion
	}
}
