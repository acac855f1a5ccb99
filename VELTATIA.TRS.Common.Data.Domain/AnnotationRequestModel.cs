/*
 * Carries a submission key, source and destination names, the current user and the annotation
 * types wanted.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class AnnotationRequestModel
    {
        public string SubmissionKey { get; set; }
        public string DmsSource { get; set; }
        public string DestinationSource { get; set; }
        public string CurrentUser { get; set; }
        public string[] AnnotationTypes { get; set; }
    }
}
