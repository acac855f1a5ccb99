/*
 * Contract for an object attached to one worker process at a time, receiving that worker's
 * cancellation and cancellable-state changes.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
	public interface IWorkerProcessHelper
	{
		#region Properties

		IWorkerProcess AttachedWorkerProcess { get; }

		#endregion

		void HandleProcessCancellation();
		void SetProcessCancellable(bool isCancellable, bool showMessage);
		void AttachWorkerProcess(IWorkerProcess proc);
		void DetachWorkerProcess();
	}
}
