/*
 * Gateway status names as string constants. Several contain spaces or an apostrophe, so they work
 * only as exact text values and not as identifiers.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionGateway
{
    public class ESGNextGenStatus
    {
        public const string Wait = "Wait";
        public const string Processing = "Processing";
        public const string Submitted = "Submitted";
        public const string Failed = "Failed";
        public const string UploadInitiated = "Upload Initiated";
        public const string UploadReceived = "Upload Received";
        public const string SubmittedToCenter = "Submitted to Center";
        public const string CenterResponseSent = "Center's Response Sent";
    }
}
