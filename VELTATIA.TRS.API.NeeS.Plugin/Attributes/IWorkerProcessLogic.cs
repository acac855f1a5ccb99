/*
 * Contract for getting an IWorkerProcess from a WorkerProcessModel, either by creating one
 * asynchronously or by attaching the model to an existing process.
 */
using VELTATIA.TRS.API.Core.Models;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using VELTATIA.TRS.Common.Data.Interface;
using System.Collections.Concurrent;
using VELTATIA.TRS.Common.Core.Interface;
using System.Threading;
using VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess;

namespace VELTATIA.TRS.API.NeeS.Plugin.Attributes
{
	public interface IWorkerProcessLogic
	{
		/// <summary>
		/// The token lets callers abandon creation before it completes.
		/// </summary>
		Task<IWorkerProcess> CreateWorkerProcess(WorkerProcessModel model, CancellationToken cancelToken);

		IWorkerProcess AttachToWorkerProcess(WorkerProcessModel model, IWorkerProcess workerProcess);
	}
}
