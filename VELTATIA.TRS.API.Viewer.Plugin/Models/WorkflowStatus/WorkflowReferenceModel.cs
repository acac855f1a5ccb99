/*
 * Links a workflow key to both a numeric status id and a WorkflowStatusEnum value.
 */
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus
{
    public class WorkflowReferenceModel
    {
        public string WorkflowKey { get; set; }
        public int WorkflowStatusId { get; set; }
        public WorkflowStatusEnum WorkflowStatus { get; set; }
    }
}
