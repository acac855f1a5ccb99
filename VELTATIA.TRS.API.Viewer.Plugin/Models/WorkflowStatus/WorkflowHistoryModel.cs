/*
 * Records one workflow history entry: the review sequence, a message label, a comment, the status
 * text and the time it was updated.
 */
using VELTATIA.TRS.Viewer.Entity.DossierView;
using System;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus
{
    public class WorkflowHistoryModel
    {
        public string ReviewSequence { get; set; }
        public string MessageLabel { get; set; }
        public string Comment { get; set; }
        public string Status { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
