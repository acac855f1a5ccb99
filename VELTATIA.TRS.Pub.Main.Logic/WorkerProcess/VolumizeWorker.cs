/*
 * Runs volumizing as a worker process. Initialize must be called first: it parses the break levels
 * and stores the options in fields. The WorkerProcess base then runs DoWorkInternal, which hands
 * all of them to the publication's Volumize. Status messages report the start, a failure, and the
 * final volume count before the worker finishes.
 */
namespace VELTATIA.TRS.Pub.Main.Logic.WorkerProcess
{
    #region Using Directives
    using System;
	using System.Collections;
	using System.Linq;
	using VELTATIA.TRS.Common.Core.Interface;
	using VELTATIA.TRS.Common.Data.Interface.Enums;
	using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Utilities;
	using VELTATIA.TRS.Pub.Region.Core.Base.Logic.WorkerProcess;
    #endregion
    /// <summary>
    /// Splits a publication into volumes at the nodes of the given outline levels.
    /// </summary>
    public class VolumizeWorker : WorkerProcess
	{
		public override string WorkerName { get { return "Volumize Publication"; } }
		#region Member Variables
		private IPublication _publication = null;
		/// <summary>
		/// Break levels as boxed ints, in the order the parser returned them, because Volumize
		/// takes an ArrayList.
		/// </summary>
		private ArrayList _levels = null;
		private Boolean _doNotDiscardUserCreated = false;
		private Boolean _autoVolumeBreakUserCreated = false;
		private Boolean _renameLockedVolumes = false;
		private Boolean _allowEmptyVolumes = false;
		#endregion

		/// <summary>
		/// nodeLevel names the levels that start a volume, as a level string ("1", "1,2", "1-3").
		/// A level string with a bad range is refused.
		/// </summary>
		public void Initialize(IPublication publication, string nodeLevel, bool doNotDiscardUserCreated, bool autoVolumeBreakUserCreated, bool renameLockedVolumes, bool allowEmptyVolumes)
		{
			// Parsing comes before any field is set, so a refused level string throws and leaves
			// the worker's earlier state unchanged.
			var levels = new StringParser().ParseLevelString(nodeLevel);
			if (levels == null)
				throw new ArgumentException("The volume break levels \"" + nodeLevel + "\" are not valid.", nameof(nodeLevel));
			_publication = publication;
			// Each parsed item is cast to string and converted. An item that is not a string
			// throws InvalidCastException, and one that is not a number throws FormatException.
			_levels = new ArrayList(levels.Cast<string>().Select(l => Convert.ToInt32(l)).ToArray());
			_doNotDiscardUserCreated = doNotDiscardUserCreated;
			_autoVolumeBreakUserCreated = autoVolumeBreakUserCreated;
			_renameLockedVolumes = renameLockedVolumes;
			_allowEmptyVolumes = allowEmptyVolumes;
		}

		#region Abstract Overrides
		/// <summary>
		/// Initialize must have run first: with no publication stored, reading its Name throws
		/// NullReferenceException.
		/// </summary>
		protected override WorkerProcessStatus DoWorkInternal()
		{
			SetStatusMessage("Volumizing publication " + _publication.Name + ".", MessageSeverity.Info);
			_publication.Volumize(_levels, _doNotDiscardUserCreated, _autoVolumeBreakUserCreated, _renameLockedVolumes, _allowEmptyVolumes);
			return WorkerProcessStatus.Completed;
		}

		protected override void HandleError(Exception ex)
		{
			// ToString puts the full exception text, stack trace included, into the error status.
			SetStatusMessage("Volumize failed: " + ex.ToString(), MessageSeverity.Error);
		}

		protected override void PreFinishedEvent()
		{
			// A null Volumes collection is reported as zero volumes instead of throwing.
			SetStatusMessage("Publication " + _publication.Name + " has " + (_publication.Volumes == null ? 0 : _publication.Volumes.Count) + " volume(s).", MessageSeverity.Success);
		}
		#endregion
	}
}
