/*
 * Runs an import as a worker job. The custom object passed in carries the import engine in its Tag
 * and the target publication, which is also copied into the worker data. The import runs inside a
 * PDF library helper scope. Afterwards each volume of the publication seen by the completed-panel
 * logic gets its volume table, and privileges are assigned. The worker owns the custom object and
 * disposes it in Dispose.
 */
namespace VELTATIA.TRS.Pub.Main.Logic.WorkerProcess
{
	using VELTATIA.TRS.Common.Core.Interface;
	using VELTATIA.TRS.Common.Core.Logic;
	using VELTATIA.TRS.Common.Data.Interface.Enums;
	using VELTATIA.TRS.Pub.Framework.Interface;
	using global::Unity;
	using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Helpers;
	using VELTATIA.TRS.Pub.Main.Logic.ImportEngine;
	using VELTATIA.TRS.Pub.Main.Interface;
	using VELTATIA.TRS.Pub.Region.Core.Base.Logic.WorkerProcess;
	using System;

	public class ImportWorker : VELTATIA.TRS.Pub.Region.Core.Base.Logic.WorkerProcess.WorkerProcess
	{
		#region Member Variables

		private ICustomObject _customObject;

		#endregion

		#region Constructor

		public ImportWorker(ICustomObject customObject )
		{
			_customObject = customObject;
		}
		#endregion

		[Dependency] public Func<PdfLibraryHelper> PdfLibraryHelper { get; set; }

		[Dependency] public Func<ICustomObject, ICompletedPanelLogic> GetCompletedPanel { get; set; }

		#region Properties

		protected override WorkerProcessData WorkerProcessData
		{
			get
			{
				var data = base.WorkerProcessData;
				data.Publication = _customObject.Publication;
				return data;
			}
		}

		public override string WorkerName { get { return "Import"; } }

		public override DatabaseTransactionType DatabaseTransactionType { get { return DatabaseTransactionType.SaveProperties; } }
		#endregion

		#region Methods

		protected override WorkerProcessStatus DoWorkInternal()
		{
			// If Tag holds no ImportEngine, nothing is imported and the job still reports
			// Completed.
			var importEngine = _customObject.Tag as ImportEngine;
			if(importEngine != null)
			{
				AttachToHelperObjects(new []{importEngine.ImportEngineLogic},true);

				importEngine.InitializeData(_customObject);
				// The helper is created for each run and disposed as soon as Import returns or
				// throws; volume tables and privileges are handled outside that scope.
				using(PdfLibraryHelper())
				{
					importEngine.Import();
				}
				var importLogic = GetCompletedPanel(_customObject);
				foreach(IVolume volume in importLogic.Publication.Volumes)
				{
					volume.CreateVolumeTable();
				}
				importLogic.AssignPrivilege();
			}
			return WorkerProcessStatus.Completed;
		}

		protected override void HandleError(Exception ex)
		{
			// The import logic reports the failure to the user and deletes the publication; the
			// cause goes to the log.
			Logger.Error("The import failed.", ex);
		}


		#endregion

		public override void Dispose()
		{
			base.Dispose();
			PdfLibraryHelper = null;
			GetCompletedPanel = null;
			// Disposing the worker also disposes the custom object, so callers must not reuse it
			// afterwards.
			_customObject?.Dispose();
		}
	}
}
