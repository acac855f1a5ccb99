/*
 * Holds string constants naming US metadata fields: application, submission, product, contact,
 * telephone, promotional material, form and cross-reference details.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Region.US.Entity
{
    /// <summary>
    /// Every member is const, so each value is compiled into the code that uses it; changing a
    /// value means rebuilding those callers too.
    /// </summary>
    public class UsMetadataNames
    {
      public const string APPLICATION_TYPE = "application-type";
      public const string SUBMISSION_TYPE = "submission-type";
      public const string SUBMISSION_DATE = "submission-date";
      public const string SUBMISSION_DESCRIPTION = "submission-description";
      public const string COMPANY_NAME = "company-name";
      public const string PRODUCT_NAME = "product-name";
      public const string PRODUCT_TYPE = "product-type";
      public const string APPLICANT_CONTACT_NAME = "applicant-contact-name";
      public const string APPLICANT_CONTACT_TYPE = "applicant-contact-type";
      public const string TELEPHONE_NUMBER_TYPE = "telephone-number-type";
      public const string SUBMISSION_SUB_TYPE = "submission-sub-type";
      /// <summary>
      /// The constant name is shortened to SUPP, but the value spells out "supplement".
      /// </summary>
      public const string SUPP_EFFECTIVE_DATE_TYPE = "supplement-effective-date-type";
      public const string FORM_TYPE = "form-type";
      /// <summary>
      /// The constant names use PROMOTION, while the values use "promotional"; code matching on
      /// text must use the values.
      /// </summary>
      public const string PROMOTION_MATERIAL_TYPE = "promotional-material-type";
      public const string PROMOTION_MATERIAL_AUDIENCE_TYPE = "promotional-material-audience-type";
      public const string PROMOTION_MATERIAL_DOC_TYPE = "promotional-material-doc-type";
      /// <summary>
      /// Unlike the other names, this value is the bare "id" with no "company" prefix.
      /// </summary>
      public const string COMPANY_ID = "id";
      public const string APPLICATION_NUMBER = "application-number";
      public const string APPLICATION_CONTAINING_FILES = "application-containing-files";
      public const string MATERIAL_ID = "material-id";
      public const string ISSUE_DATE = "issue-date";
      /// <summary>
      /// This is the only value with an upper-case letter ("elementId"), so a case-sensitive match
      /// has to keep that spelling.
      /// </summary>
      public const string FORM_TYPE_ELEMENTID_MAPPING = "form-type-elementId-mapping";
      public const string RELATED_ECTD_SEQUENCE = "related-ectd-sequence";
      public const string CROSS_REFERENCE_APPLICATION_NUMBER = "cross-reference-application-number";
      public const string SUBMISSION_ID = "submission-id";
      public const string SEQUENCE_NUMBER = "sequence-number";
      public const string TELEPHONE = "telephone";
      public const string EMAIL = "email";
      public const string CENTER = "center";
      public const string FORM_LOCATION = "form-location";
    }
}
