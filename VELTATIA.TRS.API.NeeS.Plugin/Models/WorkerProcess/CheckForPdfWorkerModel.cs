/*
 * Worker request that adds a long publication id and a selected node id to the base process type
 * and connection id.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Exceptions;
using VELTATIA.TRS.API.NeeS.Plugin.Attributes;
using VELTATIA.TRS.API.NeeS.Plugin.Business.Json;
using Newtonsoft.Json;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess;
using System;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess
{
    public class CheckForPdfWorkerModel : WorkerProcessModel
    {
        public long PubId { get; set; }
        public long SelectedNodeId { get; set; }
    }
}
