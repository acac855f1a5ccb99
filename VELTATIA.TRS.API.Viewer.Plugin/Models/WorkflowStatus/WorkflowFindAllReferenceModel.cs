/*
 * Identifies a dossier location for workflow reference lookups: dossier key, submission under
 * review, sequence number, module, workflow key, tree view, region, xlink href, checksum and
 * language code. Every member except DossierKey is a string.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus
{
    public class WorkflowFindAllReferenceModel
    {
        public long DossierKey { get; set; }
        public string SubmissionReview { get; set; }
        public string SequenceNumber { get; set; }
        public string Module { get; set; }
        public string WorkflowKey { get; set; }
        public string TreeView { get; set; }
        public string Region { get; set; }
        public string XlinkHref { get; set; }
        public string Checksum { get; set; }
        public string Langcode { get; set; }
    }
}
