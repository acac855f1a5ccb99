/*
 * Contract for a dialog that receives status, cancellability and progress updates from workers.
 * Every call except GetProgressBarMax carries IWorkerProcessData to tell workers apart.
 * GetProgressBarMax takes only a connection id.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Interface
{
	public interface IWorkerStatusDialog
	{
        void StatusChanged(string newStatus, MessageSeverity severity, IWorkerProcessData workerProcessData);
        void CancellableChanged(bool isCancellable, IWorkerProcessData workerProcessData);
        void SetProgressBarMax(int max, IWorkerProcessData workerProcessData);
        int GetProgressBarMax(string connectionId);
		void SetProgressBarStep(int step, IWorkerProcessData workerProcessData);
        int GetProgressBarStep(IWorkerProcessData workerProcessData);
        void SetProgressBarValue(int val, IWorkerProcessData workerProcessData);
        int GetProgressBarValue(IWorkerProcessData workerProcessData);
        void PerformProgressBarStep(IWorkerProcessData workerProcessData);
	}
}
