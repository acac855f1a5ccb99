/*
 * Data a worker hands to a status dialog: its counters, name, connection id and publication.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IWorkerProcessData
    {
        int ErrorCounter { get; set; }
        int WarningCounter { get; set; }
        string WorkerName { get; set; }
        string ConnectionId { get; set; }
        IPublication Publication { get; set; }
    }
}
