/*
 * Holds table-of-contents export data for a dossier. ExportDossierTOCModel is one row per leaf,
 * and ExpandTOCModel wraps a list of these rows with the NextPage, NextLeaf and SubmissionNumber
 * paging values. Submission starts as an empty list, but ExportReportData has no initializer and
 * stays null until it is set.
 */
using System.Collections.Generic;
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.DossierView
{
    /// <summary>
    /// To keep the expand node result data
    /// </summary>
    public class ExportDossierTOCModel
    {
        public string ElementName { get; set; }
        public string FileTitle { get; set; }
        public string FileName { get; set; }
        public string Sequence { get; set; }
        public string LifeCycleOperator { get; set; }
        public string XlinkHref { get; set; }
        public string LeafId { get; set; }
        public string TreeFullPath { get; set; }
    }

    /// <summary>
    /// To keep the export data model
    /// </summary>
    public class ExpandTOCModel
    {
        public List<ExportDossierTOCModel> ExportReportData { get; set; }
        public List<VELTATIA.TRS.Viewer.Ectd.Entity.Submission> Submission { get; set; } = new List<VELTATIA.TRS.Viewer.Ectd.Entity.Submission>();
        public int NextPage { get; set; }
        public int NextLeaf { get; set; }
        public string SubmissionNumber { get; set; }
    }
}
