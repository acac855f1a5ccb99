/*
 * Runs a PDF rendition check as a worker job and reports the outcome through status messages.
 * DoWorkInternal gets a fresh checker from the injected factory, binds it to this worker, and
 * keeps the list it returns of nodes lacking a PDF. PreFinishedEvent reads that list, so it
 * depends on the work step having run first. Dispose drops the factory.
 */
namespace VELTATIA.TRS.Pub.Main.Logic.WorkerProcess
{
    #region Using Directives
    using System;
	using System.Collections;
	using global::Unity;
	using VELTATIA.TRS.Common.Core.Interface;
	using VELTATIA.TRS.Pub.Region.Core.Base.Logic.WorkerProcess;
	using VELTATIA.TRS.Common.Data.Interface.Enums;
    #endregion
    public class CheckForPdfWorker : WorkerProcess
	{
		[Dependency]
		public Func<CheckForPdf> CreateWorkCheckForPdf
		{
			get; set;
		}
		public override string WorkerName { get { return "Check for New Document Version and PDF Rendition"; } }
		#region Member Variables
		private Boolean _updateDmsRendition = false;
		private IPubNode _selectedNode = null;
		private IPublication _publication = null;
		private ArrayList _nonPDFs = null;
		#endregion

		#region Constructors
		public CheckForPdfWorker(Boolean updateDmsRendition, IPubNode selectedNode,IPublication publication)
		{
			_updateDmsRendition = updateDmsRendition;
			_selectedNode = selectedNode;
			_publication = publication;
		}

		/// <summary>
		/// Leaves the selected node null, so the check receives null for it.
		/// </summary>
		public CheckForPdfWorker(Boolean updateDmsRendition, IPublication publication)
		{
			_updateDmsRendition = updateDmsRendition;
			_publication = publication;
		}


		#endregion

		#region Abstract Overrides
		protected override WorkerProcessStatus DoWorkInternal()
		{
			var cfp = CreateWorkCheckForPdf();
			cfp.Initialize(this);
			// The returned list is kept in _nonPDFs for PreFinishedEvent, where a null or empty
			// list is reported as success.
			_nonPDFs = cfp.CheckForPdfRenditions(_updateDmsRendition,_selectedNode, _publication);
			// Detaches the checker from this worker once the check has returned.
			cfp.WorkerProcess = null;
			return WorkerProcessStatus.Completed;
		}

		protected override void HandleError(Exception ex)
		{
			SetStatusMessage("Check for Pdfs failed: " + ex.ToString(), MessageSeverity.Error);
		}

		protected override void PreFinishedEvent()
		{
           if (_nonPDFs != null && _nonPDFs.Count > 0){
                this.ShowScrollableMessageBox();
			}
			else{
                SetStatusMessage("All nodes have pdf renditions.", MessageSeverity.Success);
			}
		}
		private void ShowScrollableMessageBox()
		{
			// Each entry is written through its ToString as a separate error message, and one
			// heading message without the counter is written after all of them.
			foreach (object msg in _nonPDFs){
                SetStatusMessage(string.Format("{0}", msg), MessageSeverity.Error);
			}
            SetStatusMessageWithoutCounter("The following nodes have no PDF rendition and won't be published:", MessageSeverity.Error);
		}

        #endregion

		public override void Dispose()
		{
			base.Dispose();
			CreateWorkCheckForPdf = null;
		}

	}
}
