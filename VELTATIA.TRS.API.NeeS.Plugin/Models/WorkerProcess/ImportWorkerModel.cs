/*
 * Worker request wrapping a PubImportModel alongside the base process type and connection id.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess
{
    public class ImportWorkerModel : WorkerProcessModel
    {
        public PubImportModel PublicationModel { get; set; }
    }
}
