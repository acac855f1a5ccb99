/*
 * Carries the parameters of a workflow report request: dossier key, sequence number, tree view,
 * TOC-view flag, language code, region, dossier type and a dossier-level flag. NextPage, NextLeaf
 * and NextResult share their names with fields of WorkflowReportResult.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus
{
    public class GetWorkflowReport
    {
        public long DossierKey { get; set; }
        public string SequenceNumber { get; set; }
        public string TreeView { get; set; }
        public bool isTOCView { get; set; }
        public string langcode { get; set; }
        public string Region { get; set; }
        public int NextPage { get; set; }
        public int NextLeaf { get; set; }
        public int NextResult { get; set; }
        public string DossierType { get; set; }
        public bool IsDossierLevel { get; set; }
    }
}
