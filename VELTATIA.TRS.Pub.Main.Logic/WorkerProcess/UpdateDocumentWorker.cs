namespace VELTATIA.TRS.Pub.Main.Logic.WorkerProcess
{
	#region Using Directives
	using System;
	using System.Collections;
	using global::Unity;
	using VELTATIA.TRS.Pub.Framework.Logic;
	using VELTATIA.TRS.Common.Core.Interface;
	using VELTATIA.TRS.Common.Data.Interface.Enums;
	using VELTATIA.TRS.Pub.Region.Core.Base.Logic.WorkerProcess;
	using VELTATIA.TRS.WCF.DMS.Domain;
	using DocumentUpdateTypes = VELTATIA.TRS.Pub.Framework.Interface.Enums.DocumentUpdateTypes;
	#endregion

	/// <summary>
	/// Brings the documents of the given nodes up to date with the document store: time stamp and
	/// page count, bound version, PDF rendition and mapped metadata, as the update type asks.
	/// The table maps each node to the store file found for it (the newer labelled file for a
	/// bound-version update, else the bound file).
	/// </summary>
	public class UpdateDocumentWorker : WorkerProcess
	{
		[Dependency]
		public Func<NodeAttributePadLogic> CreateNodeAttributePadLogic { get; set; }

		/// <summary>
		/// Run once the worker has finished, whatever its outcome (the caller drops its cached
		/// node list there).
		/// </summary>
		public Action postProcess;

		public override string WorkerName { get { return "Update Documents"; } }

		#region Member Variables
		private Hashtable _nodeDmsFiles;
		private DocumentUpdateTypes _updateType;
		private bool _forceToProcess;
		#endregion

		#region Constructors
		/// <param name="forceToProcess">Rebinds to the store file's own content type when it lacks
		/// the one the document is bound to, instead of skipping the node.</param>
		public UpdateDocumentWorker(Hashtable nodeDmsFiles, DocumentUpdateTypes updateType, bool forceToProcess)
		{
			_nodeDmsFiles = nodeDmsFiles ?? new Hashtable();
			_updateType = updateType;
			_forceToProcess = forceToProcess;
		}
		#endregion

		#region Abstract Overrides
		protected override WorkerProcessStatus DoWorkInternal()
		{
			var padLogic = CreateNodeAttributePadLogic();
			int updated = 0;
			foreach (DictionaryEntry entry in _nodeDmsFiles)
			{
				CheckCancellationFlag();
				var node = (IPubNode)entry.Key;
				if (UpdateNode(padLogic, node, entry.Value as DmsFile))
				{
					updated++;
					SetStatusMessage(string.Format("Updated document of node '{0}'.", node.Name), MessageSeverity.Info);
				}
				else
				{
					SetStatusMessage(string.Format("Unable to update document of node '{0}'.", node.Name), MessageSeverity.Warning);
				}
			}
			SetStatusMessage(string.Format("{0} of {1} documents updated.", updated, _nodeDmsFiles.Count), updated == _nodeDmsFiles.Count ? MessageSeverity.Success : MessageSeverity.Warning);
			return WorkerProcessStatus.Completed;
		}

		protected override void HandleError(Exception ex)
		{
			SetStatusMessage("Update documents failed: " + ex.Message, MessageSeverity.Error);
		}

		protected override void PostFinishedEvent()
		{
			postProcess?.Invoke();
		}
		#endregion

		/// <summary>
		/// A node whose bound version is moved to the store file's label; the time stamp and page
		/// count or the metadata are then read again from the store.
		/// </summary>
		private bool UpdateNode(NodeAttributePadLogic padLogic, IPubNode node, DmsFile dmsFile)
		{
			switch (_updateType)
			{
				case DocumentUpdateTypes.UpdateTSandPC:
				case DocumentUpdateTypes.ContentChanged:
					return padLogic.UpdatePageCount(node.Publication, node);
				case DocumentUpdateTypes.UpdateMeta:
					return padLogic.UpdateMetaData(node.Publication, node).isUpdated;
				case DocumentUpdateTypes.UpdateTSPCandMeta:
				case DocumentUpdateTypes.MetaDataAndContentChanged:
					return padLogic.UpdatePageCount(node.Publication, node) & padLogic.UpdateMetaData(node.Publication, node).isUpdated;
				case DocumentUpdateTypes.UpdateToCurrentVersion:
				case DocumentUpdateTypes.PDFRendition:
					return dmsFile != null && padLogic.UpdateDocVersion(node.Publication, node, _forceToProcess, dmsFile.VersionLabel);
				case DocumentUpdateTypes.UpdateCurrentVersionandMeta:
					return dmsFile != null && padLogic.UpdateDocVersion(node.Publication, node, _forceToProcess, dmsFile.VersionLabel)
						&& padLogic.UpdateMetaData(node.Publication, node).isUpdated;
				default:
					return false;
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			CreateNodeAttributePadLogic = null;
			postProcess = null;
		}
	}
}
