/*
 * Runs a background insert of a saved DMS file's structure into a publication tree. The
 * constructor stores the file, the target node and the child flag. DoWorkInternal passes these to
 * the injected CreateIxp3Insert factory and attaches the helper it returns. It then checks for
 * cancellation, initializes the helper's data and inserts. Dispose clears the factory after the
 * base cleanup.
 */
namespace VELTATIA.TRS.Pub.Main.Logic.WorkerProcess
{
    #region Using Directives
    using System;
    using global::Unity;
	using VELTATIA.TRS.Common.Core.Interface;
	using VELTATIA.TRS.WCF.DMS.Domain;
	using VELTATIA.TRS.Pub.Region.Core.Base.Logic.WorkerProcess;
	using VELTATIA.TRS.Common.Data.Interface.Enums;

    #endregion
    /// <summary>
    /// Inserts the structure from a saved DMS file under or beside PubNode, depending on
    /// AddAsChild.
    /// </summary>
    public class PubBrowserIxp3Worker : WorkerProcess
    {
        #region Member Variables

        private IPubNode _pubNode;

        private bool _addAsChild;

        private DmsFile _dmsFile;

		/// <summary>
		/// Must be injected before the work runs, since DoWorkInternal invokes it without a null
		/// check. Dispose sets it to null.
		/// </summary>
		[Dependency] public Func<DmsFile, IPubNode, bool, Ixp3Insert> CreateIxp3Insert { get; set; }

        #endregion

        #region Properties

        public IPubNode PubNode
        {
            get
            {
                return this._pubNode;
            }
            set
            {
                this._pubNode = value;
            }
        }

        public bool AddAsChild
        {
            get
            {
                return this._addAsChild;
            }
            set
            {
                this._addAsChild = value;
            }
        }

        public DmsFile DmsFile
        {
            get
            {
                return this._dmsFile;
            }
            set
            {
                this._dmsFile = value;
            }
        }

		public override DatabaseTransactionType DatabaseTransactionType { get { return DatabaseTransactionType.SaveProperties; } }

		public override string WorkerName { get { return "Ixp3"; } }
        #endregion

		public PubBrowserIxp3Worker(DmsFile dmsFile, IPubNode node, bool addAsChild)
		{
			// The values go through the public setters, so callers can change the node, file or
			// flag after construction, up until DoWorkInternal reads them.
			this.AddAsChild = addAsChild;
			this.PubNode = node;
			this.DmsFile = dmsFile;
		}

		#region Methods

		protected override WorkerProcessStatus DoWorkInternal()
        {
			Ixp3Insert obj = this.CreateIxp3Insert(this.DmsFile, this.PubNode, this.AddAsChild);
			// The insert helper is attached before its first status message so its progress and
			// cancellation reach this worker.
			this.AttachToHelperObjects(new IWorkerProcessHelper[] { obj }, true);
            this.SetStatusMessage("Initializing Data", MessageSeverity.Success);

            // This is the only cancellation check in this method. It comes before any data is
            // initialized or inserted.
            this.CheckCancellationFlag();

            // If InitializeData returns false, nothing is inserted and the job still reports
            // Completed.
            if (obj.InitializeData())
            {
                this.SetStatusMessage("Inserting Structure", MessageSeverity.Success);
                obj.Insert();
                // Cancel is turned off after Insert returns.
                this.SetCancellable(false, false);
                this.SetStatusMessage("Insert Complete", MessageSeverity.Success);
            }

			// This method has no path that returns Failed.
			return WorkerProcessStatus.Completed;
		}

        public override void Dispose()
        {
            base.Dispose();
            // Cleared after base.Dispose, so a disposed worker keeps no factory for creating
            // further insert helpers.
            this.CreateIxp3Insert = null;
        }

        #endregion
    }
}
