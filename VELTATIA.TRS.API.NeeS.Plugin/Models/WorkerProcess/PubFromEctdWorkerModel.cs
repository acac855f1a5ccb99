/*
 * Worker request wrapping a PublicationModel alongside the base process type and connection id.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess
{
    public class PubFromEctdWorkerModel : WorkerProcessModel
    {
        public PublicationModel PublicationModel { get; set; }
    }
}
