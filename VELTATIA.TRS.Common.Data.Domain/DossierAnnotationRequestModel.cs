/*
 * Asks for the given annotation types across several submission keys for one user.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class DossierAnnotationRequestModel
    {
        public string[] SubmissionKeys { get; set; }
        public string CurrentUser { get; set; }
        public string[] AnnotationTypes { get; set; }
    }
}
