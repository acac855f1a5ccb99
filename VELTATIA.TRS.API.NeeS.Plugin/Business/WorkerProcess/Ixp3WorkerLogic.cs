/*
 * Defines the Ixp3 worker logic with one override that only awaits the base creation call, so this
 * class adds no model checks, worker setup or cleanup of its own.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using System;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.WorkerProcess
{
    /// <summary>
    /// Adds no behaviour; creation is left to the base class.
    /// </summary>
    public  class Ixp3WorkerLogic : WorkerProcessBaseLogic
    {
        public override async Task<IWorkerProcess> CreateWorkerProcess(WorkerProcessModel model, CancellationToken cancelToken)
        {
            // The base class alone decides the worker, and its result or exception passes straight
            // through.
            return await base.CreateWorkerProcess(model, cancelToken);
        }
    }

}
