/*
 * Returns a WorkflowResult, the updated workflow item trees and the resulting sequence status.
 */
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus
{
    public class WorkflowSectionDocumentResult
    {
        public WorkflowResult Result { get; set; }
        public WorkflowItem[] UpdatedTrees { get; set; }
        public WorkflowStatusEnum SequenceStatus { get; set; }
    }
}
