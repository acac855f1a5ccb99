/*
 * Worker request wrapping a PublicationVolumizeModel alongside the base process type and
 * connection id.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess
{
    public class VolumizeWorkerModel : WorkerProcessModel
    {
        public PublicationVolumizeModel VolumizeModel { get; set; }
    }
}
