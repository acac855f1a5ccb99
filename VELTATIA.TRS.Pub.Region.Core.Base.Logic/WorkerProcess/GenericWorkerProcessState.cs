using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.WorkerProcess
{
    /// <summary>
    /// Worker process state holder class
    /// </summary>
    public class GenericWorkerProcessState : WorkerProcessState
    {

        /// <summary>
        /// Constructor accepting a worker process object
        /// </summary>
        /// <param name="proc">IWorkerProcess object</param>
        public GenericWorkerProcessState(IWorkerProcess proc)
            : base(proc)
        {
        }

        /// <summary>
        /// Constructor accepting a worker process object and an existing state object
        /// </summary>
        /// <param name="proc">IWorkerProcess object</param>
        /// <param name="existingState">Existing state object</param>
        public GenericWorkerProcessState(IWorkerProcess proc, Hashtable existingState)
            : base(proc, existingState)
        {
        }

        /// <summary>
        /// Performs state cleanup - this will get called after report processing is done.
        /// </summary>
        public override void Cleanup()
        {
            // Do nothing by default
        }

    }
}
