using VELTATIA.TRS.Common.Core.Interface.Constants;

namespace VELTATIA.TRS.Common.Core.Util
{
    /// <summary>
    /// Names in a product licence's information: the licence counters (seats per feature) and
    /// the product category the viewer's seats are counted under.
    /// </summary>
    public static class LicenseInfoCategory
    {
        public const string VIEWERCATEGORY = TrsProductConstants.Viewer;
        public const string LICENSECOUNTER_VIEWER = TrsProductConstants.Viewer;
        public const string LICENSECOUNTER_VIEWERVLM = TrsProductConstants.ViewerVLM;
        public const string LICENSECOUNTER_VIEWERVALIDATION = TrsProductConstants.ViewerValidation;
        public const string LICENSECOUNTER_WORKFLOW_EDIT = TrsProductConstants.ViewerWorkflowEdit;
        public const string LICENSECOUNTER_WORKFLOW_REVIEW = TrsProductConstants.ViewerWorkflowReview;
        public const string LICENSECOUNTER_ESTAR = TrsProductConstants.eStar;
        public const string LICENSECOUNTER_ECOPY = TrsProductConstants.eCopy;
        public const string LICENSECOUNTER_ESGNEXTGEN = TrsProductConstants.ESGNextGen;
        public const string LICENSECOUNTER_TASKASSIGNMENT = "TaskAssignment";
    }
}
