/*
 * Base class for all worker requests that holds the process type and connection id. Json.NET reads
 * and writes it through WorkerProcessJsonConverter.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Exceptions;
using VELTATIA.TRS.API.NeeS.Plugin.Attributes;
using VELTATIA.TRS.API.NeeS.Plugin.Business.Json;
using Newtonsoft.Json;
using VELTATIA.TRS.API.Core.Models;
using System;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess
{
    [JsonConverter(typeof(WorkerProcessJsonConverter))]
    public class WorkerProcessModel
    {
        public WorkerProcessType ProcessType { get; set; }

        public string ConnectionId { get; set; }
    }
}
