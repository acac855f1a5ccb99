/*
 * Display titles for products, sharing field names with TrsProductConstants. Several titles differ
 * from the product value: ISM shows Administration, VELVOVOPublisher shows Publisher, Report shows
 * Reports and RPS shows eCTD4.
 */
namespace VELTATIA.TRS.Common.Core.Interface.Constants
{
    public class TrsProductTitleConstants
    {
        public const string eCTDXPress = "eCTDXPress";
        public const string ISM = "Administration";
        public const string Viewer = "Viewer";
        public const string VELVOVOPublisher = "Publisher";
        public const string Global = "Global";
        public const string VLM = "VLM";
        public const string Validation = "Validation";
        public const string JobQueue = "JobQueue";
        public const string Report = "Reports";
        public const string ViewerValidation = "ViewerValidation";
        public const string ViewerVLM = "ViewerVLM";
        public const string SSO = "SSO";
        public const string RPS = "eCTD4";
    }
}
