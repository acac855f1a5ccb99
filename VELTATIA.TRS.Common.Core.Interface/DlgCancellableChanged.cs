/*
 * Callback delegate types through which a worker process reports its status, queued messages,
 * cancellability and progress bar changes. Every delegate takes an IWorkerProcessData as its last
 * parameter, so the receiver can tell which worker raised it.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Interface
{
    //declare some callback methods for the setting of status, progressbar etc
    public delegate void DlgWorkerStatusChanged(WorkerProcessStatus status, IWorkerProcessData workerProcessData);
    /// <summary>
    /// Messages arrive in a non-generic ArrayList, so receivers must cast each element.
    /// </summary>
    public delegate void DlgFlushMessageQueue(System.Collections.ArrayList messages, IWorkerProcessData workerProcessData);
    public delegate void DlgStatusChanged(string newStatus, MessageSeverity severity, IWorkerProcessData workerProcessData);
    public delegate void DlgCancellableChanged(bool isCancellable, IWorkerProcessData workerProcessData);
    public delegate void DlgSetProgressBarMax(int max, IWorkerProcessData workerProcessData);
    public delegate void DlgSetProgressBarValue(int val, IWorkerProcessData workerProcessData);
    public delegate void DlgSetProgressBarStep(int step, IWorkerProcessData workerProcessData);
    public delegate void DlgPerformProgressBarStep(IWorkerProcessData workerProcessData);

}
