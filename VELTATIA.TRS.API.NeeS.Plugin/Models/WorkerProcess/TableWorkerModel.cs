/*
 * Worker request wrapping a GenerateTablesModel alongside the base process type and connection id.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess
{
    public class TableWorkerModel : WorkerProcessModel
    {
        public GenerateTablesModel GenerateTablesModel { get; set; }
    }
}
