/*
 * Adds no fields and carries only the base process type and connection id.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess
{
    public class Ixp3WorkerModel : WorkerProcessModel
    {

    }
}
