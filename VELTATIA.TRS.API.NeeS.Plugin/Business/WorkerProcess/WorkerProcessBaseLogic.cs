/*
 * Runs long-lived worker processes and streams their progress to one client connection.
 * StartWorkerProcess picks a subclass logic by ProcessType and lets it build the worker. It then
 * subscribes that logic's handlers to the worker's events, stamps the connection ID, and starts
 * the worker thread if it is not already running. Afterwards it polls once a second until the
 * thread ends or a cancel arrives from the token or the client. Worker events become
 * WorkerMessageModel messages sent through MessageBusiness: status changes, flushed log lines
 * colored by severity, cancel-button state and final error and warning counts.
 */
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.NeeS.Plugin.Attributes;
using VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Pub.Main.Logic.WorkerProcess;
using log4net;
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.WorkerProcess
{
    public class WorkerProcessBaseLogic : BaseNeeSLogic, IWorkerProcessLogic
    {
        /// <summary>
        /// The logger is static and public, so every subclass logs under this declaring type.
        /// </summary>
        public static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<PublicationLogic> PublicationLogic { get; set; }

        private MessageBusiness _messageBusiness;
        [Dependency]
        public Func<MessageBusiness> GetMessageLogicInstance { get; set; }
        public MessageBusiness MessageLogic
        {
            get
            {
                // The message service is resolved once per logic instance. Every client message
                // below goes through it, so a missing factory leaves it null and makes those sends
                // throw.
                if (_messageBusiness == null && GetMessageLogicInstance != null)
                {
                    _messageBusiness = GetMessageLogicInstance();
                }
                return _messageBusiness;
            }
        }

        /// <summary>
        /// Each worker kind has its own injected logic factory, and CreateWorkerProcessLogic picks
        /// one of them.
        /// </summary>
        [Dependency]
        public Func<PubFromEctdWorkerLogic> PubFromEctdWorkerLogic { get; set; }
        [Dependency]
        public Func<CheckForPdfWorkerLogic> CheckForPdfWorkerLogic { get; set; }
        [Dependency]
        public Func<CloneWorkerLogic> CloneWorkerLogic { get; set; }
        [Dependency]
        public Func<DragDropWorkerLogic> DragDropWorkerLogic { get; set; }
        [Dependency]
        public Func<ExportOutlineWorkerLogic> ExportOutlineWorkerLogic { get; set; }
        [Dependency]
        public Func<ImportWorkerLogic> ImportWorkerLogic { get; set; }
        [Dependency]
        public Func<Ixp3WorkerLogic> Ixp3WorkerLogic { get; set; }
        [Dependency]
        public Func<PubBrowserIxp3WorkerLogic> PubBrowserIxp3WorkerLogic { get; set; }
        [Dependency]
        public Func<TableWorkerLogic> TableWorkerLogic { get; set; }
        [Dependency]
        public Func<UpdateDocumentWorkerLogic> UpdateDocumentWorkerLogic { get; set; }
        [Dependency]
        public Func<VolumizeWorkerLogic> VolumizeWorkerLogic { get; set; }

        /// <summary>
        /// Returns true when the worker thread ended or was cancelled, and also when no worker was
        /// built and a FAILED message was sent. Returns false when the model has no connection ID
        /// or when an exception was caught and reported.
        /// </summary>
        public async Task<bool> StartWorkerProcess(WorkerProcessModel model, CancellationToken cancelToken)
        {
            IWorkerProcess workerProcess = null;
            try
            {
                // For a ProcessType the switch does not handle this is null, so the next call
                // throws NullReferenceException. That exception is reported to the client as
                // FAILED, and the method returns false.
                var workerProcessLogic = CreateWorkerProcessLogic(model);
                workerProcess = await workerProcessLogic.CreateWorkerProcess(model, cancelToken);

                if (workerProcess != null)                         //if worker process created successfully
                {
                    // The handlers are attached by the chosen subclass logic, so that instance's
                    // overrides receive the worker's events, not this dispatcher's.
                    workerProcess = workerProcessLogic.AttachToWorkerProcess(model, workerProcess);
                    // A worker without a connection ID is never started. The finally block still
                    // disposes it.
                    if (String.IsNullOrEmpty(workerProcess.ConnectionId))
                    {
                        return false;
                    }

                    //Check if thread is already running (for resumed worker thread, which is already started)
                    if (!workerProcess.WorkerThread.IsAlive)
                    {
                        workerProcess.WorkerThread.Start();
                    }

                    // The polling blocks the calling thread. Cancel requests are noticed at most
                    // about one second late, and the loop exits right after CancelProcess without
                    // waiting for the thread to end.
                    while (workerProcess.WorkerThread.IsAlive)
                    {
                        if (cancelToken.IsCancellationRequested)
                        {
                            workerProcess.CancelProcess();
                            break;
                        }

                        // This is a cancel the client flagged against its connection ID, as
                        // opposed to the server-side token above.
                        if (MessageLogic.CheckClientIsCancel(model.ConnectionId))
                        {
                            workerProcess.CancelProcess();
                            break;
                        }

                        System.Threading.Thread.Sleep(1000);
                    }
                }
                else
                {
                    ShowError(model, "An error has occurred while trying to start this worker. Worker could not be found.  Please try resuming this process again.");
                }
                return true;
            }
            catch (Exception ex)
            {
                ShowError(model, ex.Message);
            }
            finally
            {
                // This runs on every path, including the early return, so the worker is always
                // disposed here when one was created. A full garbage collection is then forced.
                workerProcess?.Dispose();
                GC.Collect();
            }
            return false;
        }


        /// <summary>
        /// The base version builds no worker. Subclasses override it, and a null result leads
        /// StartWorkerProcess to report that the worker could not be found.
        /// </summary>
        public virtual async Task<IWorkerProcess> CreateWorkerProcess(WorkerProcessModel model, CancellationToken cancelToken)
        {
            await Task.Run(() => { });
            return null;
        }
        /// <summary>
        /// Returns null for an unhandled ProcessType. Any exception thrown by a factory is logged
        /// and also gives null.
        /// </summary>
        public virtual IWorkerProcessLogic CreateWorkerProcessLogic(WorkerProcessModel model)
        {
            IWorkerProcessLogic workerPrcLogic = null;
            try
            {
                switch (model.ProcessType)
                {
                    case WorkerProcessType.PubFromEctdWorker:
                        workerPrcLogic = PubFromEctdWorkerLogic();
                        break;
                    case WorkerProcessType.CheckForPdfWorker:
                        workerPrcLogic = CheckForPdfWorkerLogic();
                        break;
                    case WorkerProcessType.DragDropWorker:
                        workerPrcLogic = DragDropWorkerLogic();
                        break;
                    case WorkerProcessType.CloneWorker:
                        workerPrcLogic = CloneWorkerLogic();
                        break;
                    case WorkerProcessType.ExportOutlineWorker:
                        workerPrcLogic = ExportOutlineWorkerLogic();
                        break;
                    case WorkerProcessType.ImportWorker:
                        workerPrcLogic = ImportWorkerLogic();
                        break;
                    case WorkerProcessType.Ixp3Worker:
                        workerPrcLogic = Ixp3WorkerLogic();
                        break;
                    case WorkerProcessType.PubBrowserIxp3Worker:
                        workerPrcLogic = PubBrowserIxp3WorkerLogic();
                        break;
                    case WorkerProcessType.TableWorker:
                        workerPrcLogic = TableWorkerLogic();
                        break;
                    case WorkerProcessType.UpdateDocumentWorker:
                        workerPrcLogic = UpdateDocumentWorkerLogic();
                        break;
                    case WorkerProcessType.VolumizeWorker:
                        workerPrcLogic = VolumizeWorkerLogic();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return workerPrcLogic;
        }

        /// <summary>
        /// Each call adds another subscription to all four events, so attaching the same worker
        /// twice would deliver every event twice.
        /// </summary>
        public virtual IWorkerProcess AttachToWorkerProcess(WorkerProcessModel model, IWorkerProcess workerProcess)
        {
            workerProcess.WorkerStatusChanged += new DlgWorkerStatusChanged(this.WorkerStatusChanged);
            workerProcess.FlushMessageQueueEvent += new DlgFlushMessageQueue(this.WorkerMessageQueueFlushed);
            workerProcess.SetStatusEvent += new DlgStatusChanged(this.StatusChanged);
            workerProcess.SetCancellableEvent += new DlgCancellableChanged(this.CancellableChanged);
            workerProcess.ConnectionId = model.ConnectionId;
            return workerProcess;
        }

        /// <summary>
        /// Sends the closing summary: error and warning counts and the end time in 12-hour form,
        /// such as "3:05:09 PM". It also turns off the cancel flag and re-enables actions.
        /// </summary>
        protected virtual void CommonWorkFinishedProcess(IWorkerProcessData workerProcessData)
        {
            MessageLogic.SendMessageToClient(workerProcessData.ConnectionId, new WorkerMessageModel(workerProcessData)
            {
                NumberOfError = workerProcessData.ErrorCounter,
                NumberOfWarning = workerProcessData.WarningCounter,
                EndTime = DateTime.Now.ToString("h:mm:ss tt"),
                IsCancel = false,
                IsEnableAction = true,
            });
        }
        /// <summary>
        /// Every status except Closed is first echoed to the client. The status-specific handler
        /// then runs.
        /// </summary>
        protected virtual void WorkerStatusChanged(WorkerProcessStatus status, IWorkerProcessData workerProcessData)
        {
            if (status != WorkerProcessStatus.Closed)
            {
                // Locking on this instance keeps concurrent sends from this logic from
                // interleaving.
                lock (this)
                {
                    MessageLogic.SendMessageToClient(workerProcessData.ConnectionId, new WorkerMessageModel(workerProcessData)
                    {
                        Status = status
                    });
                }
            }

            switch (status)
            {
                case WorkerProcessStatus.Working:
                    // Working counts as the start, so WorkStarted supplies the start time and the
                    // PROCESSING label.
                    WorkStarted(workerProcessData);
                    break;
                case WorkerProcessStatus.Failed:
                    WorkFailed(workerProcessData);
                    break;
                case WorkerProcessStatus.Successful:
                    WorkSuccessful(workerProcessData);
                    break;
                case WorkerProcessStatus.Cancelled:
                    WorkCancelled(workerProcessData);
                    break;
                case WorkerProcessStatus.Closed:
                    WorkClosed(workerProcessData);
                    break;
            }
        }

        /// <summary>
        /// The start message enables cancelling and carries the start time, such as "9:41:00 AM".
        /// </summary>
        protected virtual void WorkStarted(IWorkerProcessData workerProcessData)
        {
            lock (this)
            {
                MessageLogic.SendMessageToClient(workerProcessData.ConnectionId, new WorkerMessageModel(workerProcessData)
                {
                    StartTime = DateTime.Now.ToString("h:mm:ss tt"),
                    StatusName = "PROCESSING",
                    IsCancel = true,
                    IsEnableAction = true,
                });
            }
        }

        protected virtual void WorkFailed(IWorkerProcessData workerProcessData)
        {
            lock (this)
            {
                // The status label goes first and the summary second, and both are sent while the
                // same lock is held.
                MessageLogic.SendMessageToClient(workerProcessData.ConnectionId, new WorkerMessageModel(workerProcessData) { StatusName = "FAILED" });
                CommonWorkFinishedProcess(workerProcessData);
            }
        }
        protected virtual void WorkCancelled(IWorkerProcessData workerProcessData)
        {
            lock (this)
            {
                MessageLogic.SendMessageToClient(workerProcessData.ConnectionId, new WorkerMessageModel(workerProcessData) { StatusName = "CANCELLED BY USER" });
                // For a worker named "Import", this sends "PROCESS Import ABORTED." as a black
                // status line before the summary.
                StatusChanged("PROCESS " + workerProcessData.WorkerName + " ABORTED.", MessageSeverity.Status, workerProcessData);
                CommonWorkFinishedProcess(workerProcessData);
            }
        }
        protected virtual void WorkSuccessful(IWorkerProcessData workerProcessData)
        {
            lock (this)
            {
                MessageLogic.SendMessageToClient(workerProcessData.ConnectionId, new WorkerMessageModel(workerProcessData) { StatusName = "COMPLETED SUCCESSFULLY" });
                CommonWorkFinishedProcess(workerProcessData);
            }
        }

        /// <summary>
        /// Closed sends nothing. The empty lock only waits for any send in progress on this
        /// instance to finish.
        /// </summary>
        protected virtual void WorkClosed(IWorkerProcessData workerProcessData)
        {
            lock (this)
            {

            }
        }

        /// <summary>
        /// A null list does nothing. Entries that are neither ILogMessage nor string are dropped
        /// without a message.
        /// </summary>
        protected virtual void WorkerMessageQueueFlushed(System.Collections.ArrayList messages, IWorkerProcessData workerProcessData)
        {
            if (messages != null)
            {
                foreach (var message in messages)
                {
                    if (message is ILogMessage)
                    {
                        StatusChanged((message as ILogMessage).Message, (message as ILogMessage).Severity, workerProcessData);
                    }
                    else if (message is string)
                    {
                        StatusChanged(message.ToString(), MessageSeverity.Status, workerProcessData);
                    }
                }
            }
        }

        /// <summary>
        /// Warning is sent in purple italic, Info in blue, Error in bold red, and Status or any
        /// other severity in black regular. Colors go to the client as HTML color strings.
        /// </summary>
        protected virtual void StatusChanged(string newStatus, MessageSeverity severity, IWorkerProcessData workerProcessData)
        {
            var color = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.Black);
            var style = FontStyle.Regular;
            switch (severity)
            {
                case MessageSeverity.Warning:
                    color = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.Purple);
                    style = FontStyle.Italic;
                    break;
                case MessageSeverity.Status:
                    color = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.Black);
                    break;
                case MessageSeverity.Info:
                    color = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.Blue);
                    break;
                case MessageSeverity.Error:
                    color = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.Red);
                    style = FontStyle.Bold;
                    break;
            }
            // The model is built without worker data, so this message carries only the text and
            // its styling.
            MessageLogic.SendMessageToClient(workerProcessData.ConnectionId, new WorkerMessageModel()
            {
                Message = newStatus,
                MessageColor = color,
                MessageStyle = style
            });
        }

        /// <summary>
        /// Action buttons are enabled only while the worker reports that it can be cancelled.
        /// </summary>
        protected virtual void CancellableChanged(bool isCancellable, IWorkerProcessData workerProcessData)
        {
            MessageLogic.SendMessageToClient(workerProcessData.ConnectionId, new WorkerMessageModel (workerProcessData) { 
                IsEnableAction = isCancellable
            });
        }
        /// <summary>
        /// This is used when no worker data exists. It sends a complete FAILED record with one
        /// error, zero warnings, the same start and end time, and the message in red.
        /// </summary>
        protected virtual void ShowError(WorkerProcessModel model, string message)
        {
            MessageLogic.SendMessageToClient(model.ConnectionId, new WorkerMessageModel ()
            {
                StartTime = DateTime.Now.ToString("h:mm:ss tt"),
                EndTime = DateTime.Now.ToString("h:mm:ss tt"),
                StatusName = "FAILED",
                Status = WorkerProcessStatus.Failed,
                IsCancel = false,
                IsEnableAction = true,
                NumberOfError = 1,
                NumberOfWarning = 0,

                MessageColor = System.Drawing.ColorTranslator.ToHtml(Color.Red),
                Message = message,
            });
        }
    }
}
