/*
 * Carries the values one task alert fills into its template. Every field, counts and dates
 * included, is a string, so values are formatted before they are set, and an unset field stays
 * null.
 */
namespace VELTATIA.TRS.Viewer.Common.Service
{
    /// <summary>The values a task alert template can show, each as display text.</summary>
    public class TaskAlertTemplateContext
    {
        public string TaskId { get; set; }

        public string TaskTitle { get; set; }

        public string TaskStatus { get; set; }

        public string DossierName { get; set; }

        public string DossierUrl { get; set; }

        public string SequenceId { get; set; }

        public string SequenceList { get; set; }

        public string NewSubmissionCount { get; set; }

        public string ModuleName { get; set; }

        public string ModuleStatus { get; set; }

        public string DueDate { get; set; }

        public string ModuleDueDate { get; set; }

        public string UpdatedBy { get; set; }
    }
}
