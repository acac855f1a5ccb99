/*
 * Records one past workflow change: the review sequence, the user who made it, the comment, when
 * it happened and the status recorded.
 */
using System;

namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    public class WorkflowHistory
    {
        public string ReviewSequence { get; set; }
        public string Comment { get; set; }
        public string UserName { get; set; }
        public DateTime UpdatedDate { get; set; }
        public WorkflowStatusEnum Status { get; set; }
    }
}
