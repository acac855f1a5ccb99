/*
 * Contract for a disposable worker running on its own thread. It reports status, cancellability
 * and progress through events to an attached status dialog or helper objects, and counts errors
 * and warnings. Progress is driven by setting max and step, then calling PerformProgressBarStep or
 * SetProgressBarValue. Cancellation goes through CancelProcess, and CheckCancellationFlag is the
 * call for testing it.
 */
using System;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.Threading;

namespace VELTATIA.TRS.Common.Core.Interface
{
	public interface IWorkerProcess : IDisposable
	{
		event DlgWorkerStatusChanged WorkerStatusChanged;
		event DlgStatusChanged SetStatusEvent;
		event DlgFlushMessageQueue FlushMessageQueueEvent;
		event DlgCancellableChanged SetCancellableEvent;
		event DlgSetProgressBarMax SetProgressMaxEvent;
		event DlgSetProgressBarStep SetProgressStepEvent;
		event DlgSetProgressBarValue SetProgressValueEvent;
		event DlgPerformProgressBarStep PerformProgressStepEvent;

		int ErrorCounter { get; }
		int WarningCounter { get; }

		//	        Derived Properties
		double StatusMessageUpdateInterval { get; set; }
		
		//	        State Information
		DatabaseTransactionType DatabaseTransactionType { get; }
		Thread WorkerThread { get; }
		
		//	        State Capabilities
		bool SupportsProgressBar { get; }
		bool ForceablyCancel { get; }
		bool IsCancellable { get; }
		
		WorkerProcessStatus Status { get; }
		IWorkerProcessState State { get; }
		string WorkerName { get; }
		string ConnectionId { get; set; }

		void AttachToProgressDialog(IWorkerStatusDialog dialog);
		void DetachFromProgressDialog();

		void AttachToHelperObjects(IWorkerProcessHelper[] helpers, bool replace);

		void SetStatusMessage(String status, MessageSeverity severity);	

		/// <summary>
		/// 用于任务的取消button
		/// </summary>
		/// <param name="isCancellable"></param>
		/// <param name="showMessage"></param>
		void SetCancellable(Boolean isCancellable, Boolean showMessage);

		void SetProgressBarMax(int max);
		int GetProgressBarMax();
		void SetProgressBarStep(int step);
		int GetProgressBarStep();
		void SetProgressBarValue(int val);
		int GetProgressBarValue();
		void PerformProgressBarStep();
		void CancelProcess();
		void CheckCancellationFlag();
		/// <summary>
		/// Named as the variant of SetStatusMessage that leaves the error and warning counters
		/// unchanged.
		/// </summary>
		void SetStatusMessageWithoutCounter(String status, MessageSeverity severity);
	}
}
