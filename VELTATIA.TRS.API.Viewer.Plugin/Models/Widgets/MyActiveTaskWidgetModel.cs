/*
 * Describes one task row: the task id, its status and display id, the dossier it belongs to, the
 * archive type and path, the submission number, and an optional due date. Indicator type, color
 * and tooltip carry a display marker. Roles starts as an empty list, so callers can add to it
 * without a null check.
 */
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets
{
    public class MyActiveTaskWidgetModel
    {
        public long TaskId { get; set; }
        public string Status { get; set; }
        public string DisplayId { get; set; }
        public long DossierKey { get; set; }
        public string DossierName { get; set; }
        public string DossierType { get; set; }
        public string ArchiveType { get; set; }
        public string ArchivePath { get; set; }
        public string SubmissionNumber { get; set; }
        public DateTime? DueDate { get; set; }

        public string IndicatorType { get; set; }
        public string IndicatorColor { get; set; }
        public string IndicatorTooltip { get; set; }

        public List<string> Roles { get; set; } = new List<string>();
    }
}
