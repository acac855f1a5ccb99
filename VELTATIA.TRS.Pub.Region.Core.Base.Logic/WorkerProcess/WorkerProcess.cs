using System;
using System.Collections;
using System.Threading;
using System.Timers;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.WorkerProcess
{
	/// <summary>
	/// This is a shared implementation of a generic WorkerProcess.  This implementation handles all the
	/// threading, event handling, and cancellation mechanisms that are common amongst all worker process
	/// implementations.  A specific worker process will inherit from this class and only needs to override
	/// the protected DoWorkInternal method.
	/// </summary>
	public abstract class WorkerProcess : IWorkerProcess, IDisposable
	{

		#region Private Properties

		/// <summary>
		/// Only read by the progress-bar getters, and each of those returns 0 before reaching it
		/// when SupportsProgressBar is true.
		/// </summary>
		private IWorkerStatusDialog _dialog;

		#endregion

		#region Protected Properties

		/// <summary>
		/// WorkersHelper objects that should be attached when Worker is executed
		/// </summary>
		private ArrayList _helpers = null;

		/// <summary>
		/// Event message queue - this queue is used to queue up status messages before feeding them
		/// to the dialog in bulk.  This will reduce the number of calls made to the UI and this
		/// increases performance and makes the UI much more responsive.
		/// </summary>
		protected ArrayList _messageQueue = new ArrayList();

		/// <summary>
		/// Handles the timer that will trigger the events that feed the UI. Affects how often (i.e. what
		/// sort of a time interval) the message queue is flushed and sent to the UI
		/// </summary>
		protected System.Timers.Timer _messageTimer = null;

		/// <summary>
		/// This the "intelligent" timer interval tracker. This is a tunable parameter that will
		/// keep track of the interval (in milliseconds) in which the event queue is flushed.  Setting to
		/// 0 will disable the queue and will cause status messages to be sent directly to the UI. If the
		/// queue is enabled, it will provide a caching mechanism where messages are held onto until it
		/// is time to flush the queue. This setting is initially obtained from the service configuration
		/// file but can be changed at any time.
		/// </summary>
		protected double _statusMessageUpdateInterval = 2000;
		#endregion

		#region Private Properties

		/// <summary>
		/// Worker process thread
		/// </summary>
		private Thread _workerThread = null;

		/// <summary>
		/// This value is used to tag the messages that are output to any attached trace listener
		/// for uniqueness
		/// </summary>
		private log4net.ILog _logger = null;

		/// <summary>
		/// SetStatusMessage warning count
		/// </summary>
		private int _warnCounter = 0;

		/// <summary>
		/// SetStatusMessage error count
		/// </summary>
		private int _errCounter = 0;

		/// <summary>
		/// State object
		/// </summary>
		protected IWorkerProcessState _state = null;

		/// <summary>
		/// Reference to the WorkerProcess status of the thread
		/// </summary>
		protected WorkerProcessStatus _status = WorkerProcessStatus.Idle;

		/// <summary>
		/// This the object that will be used to lock around the _isCancellable variable to
		/// ensure that it is accessed in a synchronized manner
		/// </summary>
		private readonly object _cancelLocker = new object();

		/// <summary>
		/// Controls whether a process can be cancelled at the current time
		/// </summary>
		private bool _isCancellable = true;

		/// <summary>
		/// Flag that controls whether the thread can gracefully exit, allowing all cleanup
		/// activities to be performed. This flag will be set to true by the Process tier
		/// and will cause the WorkerProcess DoWork method to exit after it has completed
		/// a cycle of its operation.
		/// </summary>
		private volatile bool _cancelProcess = false;

		#endregion

		#region WorkerProperties

		/// <summary>
		/// Worker Name
		/// </summary>
		public abstract string WorkerName { get; }

		/// <summary>
		/// Using the information in the generic IWorkerProcessData object, this method is the main
		/// method called and must contain all the logic necessary to perform the desired operation.
		/// </summary>
		/// <returns>
		/// Specifies the completion status of the worker process - WorkerProcessStatus.Failed vs
		/// WorkerProcessStatus.Finished and other status values will be controlled internally by
		/// the worker process implementation.
		/// </returns>
		protected abstract WorkerProcessStatus DoWorkInternal();

		/// <summary>
		/// Encapsulates the worker process' state information into an object that can be
		/// passed back to the UI - this object will also be persisted to the database for
		/// logging purposes as well.
		/// </summary>
		protected virtual WorkerProcessData WorkerProcessData
		{
			// A new snapshot is built on every read, so each event gets the counters as they stood
			// when it was raised, not a live view.
			get
			{
				WorkerProcessData wpObj = new WorkerProcessData();

				wpObj.ConnectionId = ConnectionId;
				wpObj.WorkerName = WorkerName;
				wpObj.ErrorCounter = ErrorCounter;
				wpObj.WarningCounter = WarningCounter;

				return wpObj;
			}
		}

		#endregion

		#region UI Interface Functions

		#region UI Events

		/// <summary>
		/// This event corresponds to the SetStatusMessage call that the UI makes
		/// </summary>
		public event DlgStatusChanged SetStatusEvent;

		/// <summary>
		/// This event will flush the event queue feeding the UI
		/// </summary>
		public event DlgFlushMessageQueue FlushMessageQueueEvent;

		/// <summary>
		/// This event corresponds to the SetCancellable call that the UI makes
		/// </summary>
		public event DlgCancellableChanged SetCancellableEvent;

		// These events correspond to the progress bar functions below...

		/// <summary>
		/// event to set the maximum progress bar max progress value
		/// </summary>
		public event DlgSetProgressBarMax SetProgressMaxEvent;

		/// <summary>
		/// event to set the maximum progress bar step value
		/// </summary>
		public event DlgSetProgressBarStep SetProgressStepEvent;

		/// <summary>
		/// event to set the maximum progress bar value
		/// </summary>
		public event DlgSetProgressBarValue SetProgressValueEvent;

		/// <summary>
		/// event to step the progress bar value pointer
		/// </summary>
		public event DlgPerformProgressBarStep PerformProgressStepEvent;

		/// <summary>
		/// This method is called by the message timer and will send event notifications
		/// to interested parties that are attached to the event SetStatusEvent (i.e. these
		/// will mostly likely be component UI elements that are attached to the control).
		/// </summary>
		/// <param name="sender">Object who is sending the event notification</param>
		/// <param name="e">Event arguments object containing the event parameters</param>
		private void FlushMessageQueue(object sender, ElapsedEventArgs e)
		{
			// A zero or negative interval means messages were sent directly and never queued, so
			// there is nothing to flush.
			if (StatusMessageUpdateInterval > 0)
			{
				// Count is read outside the lock, so a message added at this moment can wait for
				// the next tick or the final flush in DoWork.
				if (_messageQueue.Count > 0)
				{
					// This locks SyncRoot, the same object SetStatusMessage locks, so the two
					// exclude each other.
					lock (_messageQueue.SyncRoot)
					{
						// Handlers receive the live queue and must copy what they need before
						// returning, because it is cleared right after the call.
						if (FlushMessageQueueEvent != null)
							FlushMessageQueueEvent(_messageQueue, WorkerProcessData);
						// Clear runs even with no subscriber, so queued messages are dropped
						// rather than kept until a listener attaches.
						_messageQueue.Clear();
					}
				}
			}
		}

		/// <summary>
		/// Sets a status message value that is sent to the UI - value is normally shown
		/// in the main status bar in a UI component.  Note that the check for StatusMsgUpdateInterval
		/// is done to allow faster updating and gains percievable performance (i.e. the
		/// UI doesn't appear to freeze).  The message queue is normally flushed every couple seconds
		/// or so which gives the Process tier enough time to perform a fair chunk of work
		/// and display progress to the user.
		/// </summary>
		/// <param name="status">Status message</param>
		/// <param name="severity">Indicates the severity of the error</param>
		public virtual void SetStatusMessage(string status, MessageSeverity severity)
		{
			// With no queue, the event is raised on the calling thread, usually the worker thread,
			// so UI handlers must marshal to their own thread.
			if (StatusMessageUpdateInterval <= 0)
			{
				if (SetStatusEvent != null)
					SetStatusEvent(status, severity, WorkerProcessData);
			}
			else
			{
				// Messages are queued from the worker thread while the timer callback drains the
				// queue on a thread-pool thread, so adds must be locked.
				lock (_messageQueue.SyncRoot)
				{
					_messageQueue.Add(new LogMessage(status, severity));
				}
			}

			// Logging and counting happen whatever the interval is. Severities other than the four
			// listed are queued or sent but not logged.
			switch (severity)
			{
				case MessageSeverity.Debug:
					Logger.Debug(status);
					break;
				case MessageSeverity.Info:
					Logger.Info(status);
					break;
				case MessageSeverity.Warning:
					// The counters are not incremented atomically. They are only consistent when
					// one thread calls this method.
					_warnCounter += 1;
					Logger.Warn(status);
					break;
				case MessageSeverity.Error:
					_errCounter += 1;
					Logger.Error(status);
					break;
			}
		}

		/// <summary>
		/// Sets a status message value that is sent to the UI - value is normally shown
		/// in the main status bar in a UI component.  Note that the check for StatusMsgUpdateInterval
		/// is done to allow faster updating and gains percievable performance (i.e. the
		/// UI doesn't appear to freeze).  The message queue is normally flushed every couple seconds
		/// or so which gives the Process tier enough time to perform a fair chunk of work
		/// and display progress to the user.
		/// </summary>
		/// <param name="status">Status message</param>
		/// <param name="severity">Indicates the severity of the error</param>
		public virtual void SetStatusMessageWithoutCounter(string status, MessageSeverity severity)
		{
			// Same routing as SetStatusMessage, but warnings and errors here never change
			// WarningCounter or ErrorCounter.
			if (StatusMessageUpdateInterval <= 0)
			{
				if (SetStatusEvent != null)
					SetStatusEvent(status, severity, WorkerProcessData);
			}
			else
			{
				lock (_messageQueue.SyncRoot)
				{
					_messageQueue.Add(new LogMessage(status, severity));
				}
			}

			// Logged with the same levels as SetStatusMessage. Only the counter increments are
			// left out.
			switch (severity)
			{
				case MessageSeverity.Debug:
					Logger.Debug(status);
					break;
				case MessageSeverity.Info:
					Logger.Info(status);
					break;
				case MessageSeverity.Warning:
					Logger.Warn(status);
					break;
				case MessageSeverity.Error:
					Logger.Error(status);
					break;
			}
		}

		/// <summary>
		/// Sets progress bar maximum value - call this when you know the maximum numeric
		/// count of all the elements you are working on.
		/// </summary>
		/// <param name="max">integer maximum value</param>
		public virtual void SetProgressBarMax(int max)
		{
			// Unless SupportsProgressBar is overridden to true, this is a no-op.
			if (this.SupportsProgressBar && SetProgressMaxEvent != null)
				SetProgressMaxEvent(max, WorkerProcessData);
		}

		/// <summary>
		/// Gets the progress bar maximum value
		/// </summary>
		/// <returns>Progress bar maximum value</returns>
		public virtual int GetProgressBarMax()
		{
            // When SupportsProgressBar is true this returns 0 and the dialog is never asked. The
            // dialog is only asked when SupportsProgressBar is false.
            if (SupportsProgressBar)
                return 0;
            else if (_dialog == null)
                return 0;
            else
                return _dialog.GetProgressBarMax(ConnectionId);
		}

		/// <summary>
		/// Sets the progress bar step value - call this when you want to determine how much each individual
		/// progress unit should step the progress bar when performing a call to SetProgressBarStep.
		/// </summary>
		/// <param name="step">Progress step size</param>
		public virtual void SetProgressBarStep(int step)
		{
			if (this.SupportsProgressBar && SetProgressStepEvent != null)
				SetProgressStepEvent(step, WorkerProcessData);
		}

		/// <summary>
		/// Gets the progress bar step value
		/// </summary>
		/// <returns>Progress bar step value</returns>
		public virtual int GetProgressBarStep()
		{
            // Same guard order as GetProgressBarMax. This getter passes the data snapshot to the
            // dialog instead of ConnectionId.
            if (SupportsProgressBar)
                return 0;
            else if (_dialog == null)
                return 0;
            else
                return _dialog.GetProgressBarStep(WorkerProcessData);
		}

		/// <summary>
		/// Sets the absolute value of the progress bar to a specific value
		/// </summary>
		/// <param name="val">Progress bar value</param>
		public virtual void SetProgressBarValue(int val)
		{
		}

		/// <summary>
		/// Gets the progress bar absolute value
		/// </summary>
		/// <returns>Progress bar value</returns>
		public virtual int GetProgressBarValue()
		{
            // Same guard order as GetProgressBarMax, so 0 is returned whenever progress-bar
            // support is on or no dialog exists.
            if (SupportsProgressBar)
                return 0;
            else if (_dialog == null)
                return 0;
            else
                return _dialog.GetProgressBarValue(WorkerProcessData);
		}

		/// <summary>
		/// Performs a single incremental step in the progress bar based on the value set
		/// in SetProgressBarStep() or by the Workers Progress bar step value.
		/// </summary>
		public virtual void PerformProgressBarStep()
		{
        }

		#endregion

		#region Worker Status

		/// <summary>
		/// Worker Status
		/// </summary>
		/// <value>Returns the status of the worker process using the WorkerProcessStatus enum</value>
		public virtual WorkerProcessStatus Status { get { return this._status; } }
		/// <summary>
		/// This event is called whenever the method SetWorkerStatus is invoked - this will
		/// effectively ping the UI and cause it to update its status.
		/// </summary>
		public event DlgWorkerStatusChanged WorkerStatusChanged;

		#endregion

		/// <summary>
		/// Sets the worker status and sends out a notification to any attached recipients. This will
		/// only occur if the new status is different from the current status.
		/// </summary>
		/// <param name="status">Worker process state</param>
		protected virtual void SetWorkerStatus(WorkerProcessStatus status)
		{
			// Repeated calls with the same status raise nothing. Listeners only see transitions.
			if (status != _status)
			{
				this._status = status;

				// Raised on whatever thread calls this, which inside DoWork is the worker thread.
				if (WorkerStatusChanged != null)
					WorkerStatusChanged.Invoke(status, WorkerProcessData);
			}
		}
		#endregion

		#region Timer Properties

		/// <summary>
		/// This property controls the timing interval that is used to tell the status message
		/// queue how often it should flush the queue.  A value of zero indicates that the queue
		/// will not perform any caching and an event will be sent for every message.  If this value
		/// is set to something other than zero (normally 2000), then then the message queue
		/// will be checked approximately every 2 seconds and flushed into the event queue.
		/// </summary>
		public double StatusMessageUpdateInterval
		{
			get { return this._statusMessageUpdateInterval; }
			set
			{
				// A new interval of 0 or less stops the timer instead of reaching Timer.Interval,
				// since System.Timers.Timer throws for values that are not positive.
				if (value <= 0 && this._messageTimer != null)
					FlushMessageQueue(this, null);
				this._statusMessageUpdateInterval = value;

				// If the timer exists, then stop and reconfigure the timer
				if (this._messageTimer != null)
				{
					// Stop, set, then Start restarts the countdown with the new interval.
					this._messageTimer.Stop();
					if (this._statusMessageUpdateInterval > 0)
					{
						this._messageTimer.Interval = this._statusMessageUpdateInterval;
						this._messageTimer.Start();
					}
				}
			}
		}

        #endregion

        #region Worker Process Thread

        /// <summary>
        /// Provides access to the worker's thread - if not created when property is referenced,
        /// the worker thread is created first.
        /// </summary>
        /// <value>Handle to a Thread object that represents the process thread</value>
        public Thread WorkerThread
		{
			get
			{
				// Created lazily and cached, so this is one Thread object per instance. A Thread
				// cannot be started twice, so the instance runs once.
				if (_workerThread == null)
				{
					_workerThread = new System.Threading.Thread(DoWork);
					// WorkerName is abstract and is read here, so it must be usable by the time
					// the thread is first requested.
					_workerThread.Name = WorkerName;
				}
				return _workerThread;
			}
		}

		/// <summary>
		/// Performs actual work of the worker process - pre and post-processing calls are
		/// invoked to be performed in derived implementations.  This method is called inside
		/// the worker thread and provides a catch-all exception handler to handle the processing
		/// of thread-level exceptions.  Most exception errors that would normally occur in the work
		/// process should be handled here and no follow-up calls need to be made as a result.
		/// </summary>
		public virtual void DoWork()
		{
			// Keeps Working only if neither catch runs. Otherwise DoWorkInternal's result replaces
			// it.
			WorkerProcessStatus exitStatus = WorkerProcessStatus.Working;

			// Notify all the pre-work done listeners of the worker start event
			SetWorkerStatus(WorkerProcessStatus.Preworking);
			// This runs before the timer exists, so messages set here are queued and sent on the
			// first tick.
			PreWorkStartedEvent();

            // ------------- STEP 2. Start Timer for message queue ------------

            if (StatusMessageUpdateInterval > 0)
			{
                // The timer is only created when queueing is on. Later code checks _messageTimer
                // for null because of this.
                _messageTimer = new System.Timers.Timer(StatusMessageUpdateInterval);
                // Elapsed fires on thread-pool threads, so FlushMessageQueue runs alongside the
                // worker thread.
                _messageTimer.Elapsed += new ElapsedEventHandler(FlushMessageQueue);
				_messageTimer.Start();
			}

			// Notify both the work started event and all the post-work done listeners of the work start event
			SetWorkerStatus(WorkerProcessStatus.Working);
			// Runs before the try, so an exception here escapes DoWork and skips every cleanup
			// step in finally.
			PostWorkStartedEvent();

			// An exception from DoWorkInternal is reported only through exitStatus and
			// HandleError. DoWork itself does not throw it.
			try
			{
                // HERE's WHERE THE MAIN WORK CALL IS MADE - this method must be implemented
                // by derived classes in order for the worker process
                exitStatus = DoWorkInternal();
			}
			catch (ThreadAbortException)
			{
				// Thread.Abort from CancelProcess or CheckCancellationFlag ends up here. The
				// runtime rethrows the abort when this catch exits unless ResetAbort is called, so
				// the finally still runs but the thread ends aborted.
				exitStatus = WorkerProcessStatus.Cancelled;
				HandleCancellation();
			}
			catch (Exception ex)
			{
				// The exception stops here. Listeners learn of it through the Failed status set in
				// finally.
				exitStatus = WorkerProcessStatus.Failed;
				HandleError(ex);
			}
			finally
			{
				// Perform all pre-cleanup actions before we exit the work context
				try
				{
					// This inner try keeps a failing hook from skipping helper detachment and the
					// final Cleanup status below.
					PreCleanupEvent();

					// Set the progress bar to its maximum
					SetProgressBarValue(GetProgressBarMax());

					// Perform the cleanup operation inside the thread when the work was cancelled or failed
					if (exitStatus == WorkerProcessStatus.Cancelled || exitStatus == WorkerProcessStatus.Failed)
					{
						// State cleanup runs only on Cancelled or Failed. On success, cleanup is
						// left to the derived class.
						PerformCleanup();
					}

					// Perform any post-work cleanup operations
					PreFinishedEvent();
					// The real outcome is published before the queue is flushed for the last time.
					SetWorkerStatus(exitStatus);

					// Ensure there is nothing left in queue and do this one last time
					FlushMessageQueue(this, null);
					// The last flush runs before the timer stops, so the final tick and the final
					// flush can run at the same time. The lock around Clear keeps them from
					// clearing the list in the middle of the other.
					if (_messageTimer != null)
						_messageTimer.Stop();
					// Cleared so that a later interval change no longer reconfigures a timer that
					// has been discarded.
					_messageTimer = null;
				}
				catch (Exception ex)
				{
					// Cleanup errors are logged only. Helper detachment below still runs.
					Logger.Error(ex);
				}

				// Detach the Helpers from this worker process
				DetachFromHelperObjects();

				// Perform after-cleanup activities
				PostFinishedEvent();
				// The last transition is always Cleanup, after the exit status, so listeners that
				// only watch the final state see Cleanup, not Finished or Failed.
				SetWorkerStatus(WorkerProcessStatus.Cleanup);
			}
        }

		#endregion

		#region Cancellation Methods

		/// <summary>
		/// Determines if a worker process can be cancelled or not - this flag is checked
		/// by the Cancel() method.  If the method does not return true then an exception
		/// will be raised if Cancel is attempted to be called.
		/// </summary>
		/// <value><b>true</b> if the worker process can be cancelled now, <b>false</b> otherwise</value>
		public virtual bool ForceablyCancel
		{
			// With the default of false, CancelProcess only sets the flag, and the abort waits
			// until the worker calls CheckCancellationFlag.
			get { return false; }
		}

		/// <summary>
		/// Indicates if the WorkerProcess currently can be cancelled if it receives a cancellation
		/// request.  At certain points inside a work process, it may be more desirable to not
		/// be premature if you receive a cancellation request and to delay the cancellation until
		/// something comes back our SetStatusMessage is called again.
		/// </summary>
		/// <value>true -> WorkerProcess supports cancellation AND it is operating a state such that
		/// it can be safely cancelled, false -> WorkerProcess is in an un-cancellable state and
		/// if cancellation is requested, force quit is required instead.  The worker process class
		/// will guarantee that the PreCleanup call will be made but no further notification will
		/// be performed asynchronously.
		///</value>
		public virtual bool IsCancellable
		{
			// Read without _cancelLocker. Only writers take the lock.
			get { return _isCancellable; }
		}

		/// <summary>
		/// Control the cancellable state of the worker process. This is normally set
		/// internally by the WorkerProcess implementation but can be set externally
		/// if needed.
		/// </summary>
		/// <param name="isCancellable">Value indicating whether this process is cancellable
		/// at the moment.  Can be called both internally and externally.</param>
		/// <param name="showMessage">Value indicating whether we should display a status
		/// message at the time the cancellable state is changed.</param>
		public virtual void SetCancellable(bool isCancellable, bool showMessage)
		{
			// The value is compared before the lock is taken, so two racing callers can both pass
			// this check. Only the assignment and the notification are serialized.
			if (this._isCancellable != isCancellable)
			{
				// The status message and the event are raised while the lock is held. A handler
				// that calls SetCancellable from another thread waits until this call finishes.
				lock (this._cancelLocker)
				{
					this._isCancellable = isCancellable;

					// The message goes through SetStatusMessage at Info level, so it never changes
					// the warning or error counters.
					if (showMessage)
					{
						if (isCancellable)
							SetStatusMessage("***** LEAVING UN-CANCELLABLE PROCESS ******", MessageSeverity.Info);
						else
							SetStatusMessage("***** ENTERING UN-CANCELLABLE PROCESS ******", MessageSeverity.Info);
					}

					// Raised on the caller's thread, which may be the UI thread when this is set
					// from outside.
					if (SetCancellableEvent != null)
						SetCancellableEvent(isCancellable, WorkerProcessData);
				}
			}
		}

		/// <summary>
		/// Cancels a running process.  If ForceablyCancel is set, then the process will be
		/// forcibly terminated immediately.  The normal mechanism that is provided should use
		/// the _cancelProcess variable that is checked through out the lifetime of the process
		/// at strategic points.  One key place it is checked is by the pre-processing step alogrithm
		/// which is invoked for each report - this is the most optimal location since is in the
		/// main processing loop and is revisited frequently.  Processes should not let themselves
		/// go too long without checking this flag - usually you don't want to let a worker process
		/// go more the couple seconds or so before checking to ensure that cancellations are handled
		/// responsively.
		/// </summary>
		public void CancelProcess()
		{
			// Callers must check IsCancellable first. Otherwise this throws instead of returning
			// quietly.
			if (!this._isCancellable)
				throw new System.InvalidOperationException("This worker process is currently in a state that is not cancellable.  Please check the IsCancellable property before calling this method");

			// If the process can be forcibly cancelled, then there's no need to set the cancellation
			// flag, just terminate the thread and get on with life
			if (ForceablyCancel) WorkerThread.Abort(); else _cancelProcess = true;
		}

		/// <summary>
		/// Child classes should call this method at strategic points in their processing
		/// logic where it makes sense to check if we should kill the process due to a
		/// cancellation request
		/// </summary>
		public virtual void CheckCancellationFlag()
		{
			// The abort runs on the worker thread itself, so the ThreadAbortException goes to
			// DoWork's catch. This should only be called from inside DoWorkInternal.
			if (_cancelProcess)
				WorkerThread.Abort();
		}
        #endregion

        #region Progress Dialog

        /// <summary>
        /// Wires the status, cancellable and progress events to the dialog. A dialog already
        /// attached is detached first, so progress never goes to two dialogs.
        /// </summary>
        public virtual void AttachToProgressDialog(IWorkerStatusDialog dialog)
        {
            DetachFromProgressDialog();
            _dialog = dialog;
            if (_dialog == null)
                return;

            SetStatusEvent += _dialog.StatusChanged;
            SetCancellableEvent += _dialog.CancellableChanged;
            SetProgressMaxEvent += _dialog.SetProgressBarMax;
            SetProgressStepEvent += _dialog.SetProgressBarStep;
            SetProgressValueEvent += _dialog.SetProgressBarValue;
            PerformProgressStepEvent += _dialog.PerformProgressBarStep;
        }

        public virtual void DetachFromProgressDialog()
        {
            if (_dialog == null)
                return;

            SetStatusEvent -= _dialog.StatusChanged;
            SetCancellableEvent -= _dialog.CancellableChanged;
            SetProgressMaxEvent -= _dialog.SetProgressBarMax;
            SetProgressStepEvent -= _dialog.SetProgressBarStep;
            SetProgressValueEvent -= _dialog.SetProgressBarValue;
            PerformProgressStepEvent -= _dialog.PerformProgressBarStep;
            _dialog = null;
        }

        #endregion

        #region WorkerHelper Objects

        /// <summary>
        /// Attach a WorkerHelpers object to this worker process - this is called at application
        /// startup or in constructors and basically performs class initialization whereby a given
        /// worker process state object (ie. Corr email worker process) is given all the necessary
        /// WorkerHelpers object that will be used when performing its job tasks.
        /// </summary>
        /// <param name="helpers">Array of WorkerHelper (IWorkerProcessHelper) objects</param>
        /// <param name="replace"><b>true</b> to wipe the slate clean and setting the helpers to the
        /// newly passed in helpers, <b>false</b> to create a cumulative array and add the desired
        /// helpers to the existing collection.</param>
        public virtual void AttachToHelperObjects(IWorkerProcessHelper[] helpers, bool replace)
        {
            // If replacing, clean out all old entries and start from scratch
            if (replace)
            {
                // Helpers that were already attached are detached before the list is replaced, so
                // none of them stays pointed at this worker.
                if (_helpers != null)
                    DetachFromHelperObjects();

                // A null array makes the ArrayList constructor throw. An empty array gives an
                // empty list.
                _helpers = new ArrayList(helpers);
            }
            else
            // Create a new container if we're appending to the existing collection
            {
                // When appending, the same helper passed twice is stored twice. The reference
                // check below avoids a second Attach call for it.
                if (_helpers == null)
                    _helpers = new ArrayList();

                // A null array makes this foreach throw with a NullReferenceException.
                foreach (IWorkerProcessHelper helper in helpers)
                {
                    _helpers.Add(helper);
                }
            }

            // Call the Attach() method for every helper object in order to enable
            // them as a valid helper for this worker process
            if (_helpers != null)
            {
                // This goes over every helper, old and new, but only calls Attach on those not
                // already attached to this instance.
                foreach (IWorkerProcessHelper helper in _helpers)
                {
                    // Helpers already attached to this worker are not attached again.
                    if (helper.AttachedWorkerProcess != this) // Avoid repeated calls
                        helper.AttachWorkerProcess(this);
                }
            }
        }

        /// <summary>
        /// Detaches the current list of WorkerHelpers objects from the worker process - the WorkerProcess
        /// class expects that the same host will call the Attach method and the Detach method.
        /// </summary>
        public virtual void DetachFromHelperObjects()
        {
            // Every stored helper is detached, including any whose Attach call was skipped because
            // it was already attached here.
            if (_helpers != null)
            {
                foreach (IWorkerProcessHelper helper in _helpers)
                {
                    // Each helper is detached once for every time it appears in the list.
                    helper.DetachWorkerProcess();
                }
            }

            // The list is dropped, so helpers must be attached again before the next run.
            _helpers = null;
        }

        #endregion

        #region User Overridable Events

        /// <summary>
        /// This event indicates that the worker process is about to leave the doing work methods - this
        /// gives an opportunity to shut down anything that shouldn't be running when we leave work
        /// mode and enter into cleanup mode
        /// </summary>
        protected virtual void PreCleanupEvent()
		{			
		}

		/// <summary>
		/// This event indicates that the worker process is about to exit the Worker thread
		/// and is in clean up mode. Any clean up needed for the thread should be performed here.
		/// </summary>
		protected virtual void PreFinishedEvent()
		{			
		}

		/// <summary>
		/// This event indicates that someone has requested that a normally uncancellable
		/// event be cancelled (i.e. someone has called the Cancel method and someone has tried
		/// to gracefully exit from this worker process.
		/// </summary>
		protected virtual void PostFinishedEvent()
		{			
		}

		/// <summary>
		/// This event indicates that the worker process thread has begun its work
		/// </summary>
		protected virtual void PreWorkStartedEvent()
		{			
		}

		/// <summary>
		/// This event is invoked after the _status member of the worker process has been
		/// updated to Working - this occurs immediately after the method PreWorkStartedEvent
		/// is called internally.
		/// </summary>
		protected virtual void PostWorkStartedEvent()
		{			
		}


		/// <summary>
		/// This callback method is called if the DoWorkInternal method exits prematurely due
		/// to a cancellation being fired by the user
		/// </summary>
		protected virtual void HandleCancellation()
		{			
		}

		/// <summary>
		/// This callback method is invoked if an exception is called in the DoWork or the
		/// corresponding DoWorkInternal method handling
		/// </summary>
		/// <param name="ex">Reference to the exception object that was thrown in the context
		/// of the worker thread.</param>
		protected virtual void HandleError(Exception ex)
		{
		}

		/// <summary>
		/// Used to perform any cleanup inside the thread - will be called inside the work loop - thread
		/// should return immediately to work loop in order to continue processing.
		/// </summary>
		protected virtual void PerformCleanup()
		{
			// default behavior should cause any inherited state objects to cleanup as well
			if (State != null)
				State.Cleanup();
		}

		#endregion

		#region IWorkerProcess Members

		/// <summary>
		/// WorkerProcess warning message counter
		/// </summary>
		public virtual int WarningCounter
		{
			// Warnings sent through SetStatusMessageWithoutCounter are not counted.
			get { return _warnCounter; }
		}

		/// <summary>
		/// WorkerProcess error message counter
		/// </summary>
		public virtual int ErrorCounter
		{
			// Failures caught in DoWork are not added here unless HandleError sends an Error
			// message.
			get { return _errCounter; }
		}
		#endregion

		#region Worker Process Information

		/// <summary>
		/// Provides access to the internal system tracer facility
		/// </summary>
		/// <value></value>
		protected log4net.ILog Logger
		{
			get
			{
				// The logger is created on first use and named after the runtime type, so each
				// derived worker logs under its own name.
				return _logger ?? (_logger = log4net.LogManager.GetLogger(this.GetType()));
			}
		}
/// <summary>
/// Builds a new helper and reads the configuration on every access. The default is false.
/// </summary>
private bool DebugMode => new ConfigRetrievalHelper().GetBooleanConfig("Debug.WorkerProcesses", false);

/// <summary>
/// Provides access to a state object that is interested in caching temporal or operating
/// data while the report worker is operating.
/// </summary>
/// <value><see cref="VELTATIA.TRS.Common.Core.Interface.IWorkerProcessState"/> derived object type</value>
public virtual IWorkerProcessState State { get { return _state; } }

/// <summary>
/// Gets the database transaction type for the report order
/// </summary>
public virtual DatabaseTransactionType DatabaseTransactionType
{
	// Always Automatic unless a derived class overrides it.
	get { return DatabaseTransactionType.Automatic; }
}

/// <summary>
/// Gets and Sets the connection id for report order
/// </summary>
public string ConnectionId { get; set; }

/// <summary>
/// If set to true the WorkerProcess supports the ProgressBar functions
/// </summary>
public virtual bool SupportsProgressBar
{
	// With the default of false, the progress-bar setters do nothing and the getters ask the
	// dialog.
	get { return false; }
}
#endregion

#region IDisposable Members

/// <summary>
/// Should invoke all dispose methods for registered disposable objects in the worker process too
/// </summary>
public virtual void Dispose()
{
}

#endregion
}
}
