/*
 * Summarises a task against one dossier submission: who created and last updated it, when that
 * happened, and its related tasks and RFI links. Both lists start empty, so callers can add to
 * them without a null check.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public class SubmissionTaskDetailItem
    {
        public string DossierName { get; set; }
        public string DossierKey { get; set; } // long string format
        public string SubmissionNumber { get; set; }
        public string TaskCreator { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime LastUpdated { get; set; }
        public List<RelatedTaskModel> RelatedTasks { get; set; } = new List<RelatedTaskModel>();
        public List<TaskRfiLinkModel> RFILinks { get; set; } = new List<TaskRfiLinkModel>();
    }
}
