/*
 * Holds a worker's state in a Hashtable, tied to its worker, with Cleanup to release it.
 */
using System.Collections;

namespace VELTATIA.TRS.Common.Core.Interface
{
	public interface IWorkerProcessState
	{
		#region Properties

		Hashtable StateInfo { get; set; }
		IWorkerProcess WorkerProcess { get; }

		#endregion

		void Cleanup();
	}
}
