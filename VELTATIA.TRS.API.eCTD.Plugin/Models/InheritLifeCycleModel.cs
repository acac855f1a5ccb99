/*
 * Holds the ids for a lifecycle inheritance request: the leaf id and its path, lifecycle origin,
 * the referenced leaf's original id, and the application and submission ids.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class InheritLifeCycleModel
    {
        public long Id { get; set; }
        public string LeafIdPath { get; set; }
        public long LifeCycleOrigin { get; set; }
        public long OriginalIdOfReferencesLeaf { get; set; }
        public long ApplicationId { get; set; }
        public long SubmissionId { get; set; }
    }
}
