using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.WorkerProcess
{
	/// <summary>
	/// WorkerProcessState holds the state information for the worker process upon which it is associated.
	/// This state is kept alive throughout the entire worker process cycle so that it is accessible by multiple
	/// different objects but in a singleton context.  In certain situations, one can override this class
	/// and create a special state class that is worker instance specific but wants access to the state object
	/// in the context of the worker thread.
	/// </summary>
	public abstract class WorkerProcessState : IWorkerProcessState
	{
		/// <summary>
		/// This is a temporary holding space that stores values that are kept alive for the lifetime of the
		/// state object.  The state object lives for the lifetime of the worker process and may be used
		/// to save text/temporal values that are shared amongst many objects.
		/// </summary>
		private Hashtable _stateInfo = new Hashtable();

        /// <summary>
		/// Provides a handle to the worker process that is associated with this state information
		/// </summary>
        public IWorkerProcess WorkerProcess { get; } = null;

        /// <summary>
        /// Constructor accepting a worker process object
        /// </summary>
        /// <param name="proc">IWorkerProcess object</param>
        public WorkerProcessState(IWorkerProcess proc)
		{
			// The Hashtable stays the one created by the field initializer, so StateInfo is never
			// null after this constructor.
			WorkerProcess = proc;
		}

		/// <summary>
		/// Constructor accepting a worker process object and an existing state object
		/// </summary>
		/// <param name="proc">IWorkerProcess object</param>
		/// <param name="existingState">Existing state object</param>
		public WorkerProcessState(IWorkerProcess proc, Hashtable existingState)
		{
			// This instance shares the given table rather than copying it, so changes are seen by
			// every holder of that table.
			WorkerProcess = proc;
			// A null existingState is stored as given. StateInfo then returns null and callers
			// must check for it.
			_stateInfo = existingState;
		}

		/// <summary>
		/// State informational hashtable
		/// </summary>
		/// <value>Hashtable containing arbitrary values associated with the state of the worker process</value>
		public virtual Hashtable StateInfo
		{
			// Values put in the table live as long as this object, and Cleanup does not clear
			// them.
			get { return _stateInfo; }
			// Replacing the table does not affect other states that still hold the old one.
			set { _stateInfo = value; }
		}

		/// <summary>
		/// Performs state cleanup - this will get called after report processing is done.
		/// </summary>
		public abstract void Cleanup();
	}
}
