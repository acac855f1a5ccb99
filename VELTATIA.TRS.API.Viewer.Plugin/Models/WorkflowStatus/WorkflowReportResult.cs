/*
 * Returns a batch of WorkflowReport rows along with NextPage, NextLeaf, NextResult and
 * NextSequences. WorkflowReports has no initializer, so it is null until it is set.
 */
using VELTATIA.TRS.Viewer.Entity.DossierView;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus
{
    public class WorkflowReportResult
    {
        public int NextPage { get; set; }
        public int NextLeaf { get; set; }
        public int NextResult { get; set; }
        public string NextSequences { get; set; }
        public List<WorkflowReport> WorkflowReports { get; set; }
    }
}
