/*
 * Worker request with an int publication id and a MigrateVlm flag.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess
{
    public class CloneWorkerModel : WorkerProcessModel
    {
        public int PubId { get; set; }

        public bool MigrateVlm { get; set; }
    }
}
