/*
 * Worker request naming an update type, a publication, the selected node ids, a force flag and a
 * cache key. Its properties use lower-case names.
 */
using VELTATIA.TRS.Pub.Framework.Interface.Enums;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess
{
    public class UpdateDocumentWorkerModel : WorkerProcessModel
    {
        public DocumentUpdateTypes documentUpdateType { get; set; }
        public long publicationId { get; set; }
        public long[] selectedNodes { get; set; }
        public bool forceToProcess { get; set; }
        public string cachedKey { get; set; }
    }
}
