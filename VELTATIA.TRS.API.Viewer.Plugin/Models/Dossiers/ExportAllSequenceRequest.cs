/*
 * Describes a request to export table-of-contents rows for a dossier, optionally with metadata.
 * ExportAllSequenceRequest carries the rows, the export type, region, language, tree view and
 * dossier type. ReportMetadataModel holds one named metadata value tagged with its application and
 * sequence. MetadataColumn pairs a field name with a display title.
 */
using System.Collections.Generic;
using VELTATIA.TRS.API.Viewer.Plugin.Models.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    public class ExportAllSequenceRequest
    {
        public string DossierName { get; set; }
        public long DossierKey { get; set; }
        public List<ExportDossierTOCModel> ExportReportData { get; set; }
        public string SequenceNumber { get; set; }
        public string ExportType { get; set; }
        public bool IsExportMetadata { get; set; }
        /// <summary>
        /// M = Application, S = Submission
        /// </summary>
        public List<List<ReportMetadataModel>> ReportSourceMetadata { get; set; }
        public List<MetadataColumn> MetadataColumn { get; set; }
        /// <summary>
        /// NextTOCSeq and SessionId also appear on FileNameInfo and RequestExportDossierTOCModel.
        /// This lets the same values pass between these request and result models.
        /// </summary>
        public int NextTOCSeq { get; set; }
        public string SessionId { get; set; }
        public string Region { get; set; }
        public bool IsExportAllSeqs { get; set; }
        public string State { get; set; }
        public string Langcode { get; set; }
        public string TreeView { get; set; }
        public string DossierType { get; set; }
    }
    public class ReportMetadataModel
    {
        public string Application { get; set; }
        public string SequenceNumber { get; set; }
        public string MetadataType { get; set; }
        public string MetadataName { get; set; }
        public string MetadataValue { get; set; }
    }

    public class MetadataColumn
    {
        public string FieldName { get; set; }
        public string Title { get; set; }
    }
}
