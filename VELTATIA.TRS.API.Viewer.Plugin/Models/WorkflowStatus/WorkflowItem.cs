/*
 * A workflow tree node with a key, sequence number, type and status, linked through its Parent and
 * Children members, plus text for the leaf status and the node description.
 */
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus
{
    public class WorkflowItem
    {
        public string WorkflowKey { get; set; }
        public string SequenceNumber { get; set; }
        public WorkflowType WorkflowType { get; set; }
        public WorkflowStatusEnum WorkflowStatus { get; set; }
        public WorkflowItem[] Children { get; set; }
        public WorkflowItem Parent { get; set; }
        /// <summary>
        /// Copies only the key, sequence number, status and type. Children, Parent, LeafStatus and
        /// NodeDescription stay null on the copy, so a clone is detached from any tree.
        /// </summary>
        public WorkflowItem Clone()
        {
            return new WorkflowItem()
            {
                WorkflowKey = WorkflowKey,
                SequenceNumber = SequenceNumber,
                WorkflowStatus = WorkflowStatus,
                WorkflowType = WorkflowType,
            };
        }
        public string LeafStatus { get; set; }
        public string NodeDescription { get; set; }
    }
}
