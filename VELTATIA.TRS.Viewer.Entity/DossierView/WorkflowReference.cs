/*
 * Points from a workflow entry to the dossier content it concerns. It gives the sequence, module,
 * section and leaf titles, plus the link and template node id path that locate the leaf.
 */
namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    public class WorkflowReference
    {
        public int WorkflowStatusId { get; set; }
        public string WorkflowKey { get; set; }
        public string WorkflowTitle { get; set; }
        public string SectionTitle { get; set; }
        public WorkflowStatusEnum WorkflowStatus { get; set; }
        public string SequenceNumber { get; set; }
        public string Module { get; set; }
        public string LeafTitle { get; set; }
        public string LinkHref { get; set; }
        public string TemplateNodeIdPath { get; set; }
    }
}
