/*
 * Plain settable property bag implementing IWorkerProcessData: a worker's name, connection id,
 * publication, and error and warning counts.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class WorkerProcessData : IWorkerProcessData
    {
        public int ErrorCounter { get; set; }
        public int WarningCounter { get; set; }
        public string WorkerName { get; set; }

        public string ConnectionId { get; set; }

        public IPublication Publication { get; set; }
    }
}
