/*
 * Product identifiers as string constants. Most values equal their field names, but several
 * differ: the ViewerWorkflow constants drop the Viewer prefix, RenditionService and PublishService
 * contain spaces, and the DisplayName constants hold readable labels rather than identifiers.
 */
namespace VELTATIA.TRS.Common.Core.Interface.Constants
{
    public class TrsProductConstants
    {
        public const string eCTDXPress = "eCTDXPress";
        public const string ISM = "ISM";
        public const string Viewer = "Viewer";
        public const string VELVOVOPublisher = "VELVOVOPublisher";
        public const string Global = "Global";
        public const string VLM = "VLM";
        public const string Validation = "Validation";
        public const string JobQueue = "JobQueue";
        public const string Report = "Report";
        public const string ViewerValidation = "ViewerValidation";
        public const string ViewerVLM = "ViewerVLM";
        public const string SSO = "SSO";
        public const string Regional = "Regional";
        public const string RPS = "RPS";
        public const string Publisher = "Publisher";
        /// <summary>
        /// The value is Workflow, not ViewerWorkflow, so a lookup by value must use the shorter
        /// string; the Edit and Review variants follow the same pattern.
        /// </summary>
        public const string ViewerWorkflow = "Workflow";
        public const string ViewerWorkflowEdit = "WorkflowEdit";
        public const string ViewerWorkflowReview = "WorkflowReview";
        /// <summary>
        /// These two DisplayName constants hold readable labels for WorkflowEdit and WorkflowReview
        /// and are separate from those keys.
        /// </summary>
        public const string ViewerWorkflowEditDisplayName = "Edit Workflow Status";
        public const string ViewerWorkflowReviewDisplayName = "Review Workflow Status";
        public const string Administration = "Administration";
        public const string Publishing = "Publishing";
        /// <summary>
        /// These two values contain a space, unlike AutomationService just below, so exact matches
        /// must include it.
        /// </summary>
        public const string RenditionService = "Rendition Service";
        public const string PublishService = "Publish Service";
        public const string AutomationService = "AutomationService";
        public const string eStar = "eStar";
        public const string eCopy = "eCopy";
        public const string ESGNextGen = "ESGNextGen";
        /// <summary>
        /// This constant starts with a lowercase letter, unlike the others here; its value is a
        /// readable label for ESGNextGen.
        /// </summary>
        public const string esgNextGenDisplayName = "Send Regulatory Filing";
        public const string Publication = "Publication";
        public const string Application = "Application";
    }
}
