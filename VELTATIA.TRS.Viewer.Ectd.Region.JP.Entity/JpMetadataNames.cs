/*
 * Constant string keys for six metadata names, each lowercase and hyphenated, matching the fields
 * JpRegion stores.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Region.JP.Entity
{
    public class JpMetadataNames
    {
        public const string BRAND_NAME = "brand-name";
        public const string GENERIC_NAME = "generic-name";
        public const string SUBMISSION_NUMBER = "submission-number";
        public const string APPLICANT = "applicant";
        public const string SUBMISSION_DATE = "submission-date";
        public const string SUBMISSION_TYPE = "submission-type";
    }

}
