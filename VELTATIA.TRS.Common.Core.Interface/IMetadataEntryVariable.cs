/*
 * Read-only string properties for metadata entries: product, substance, indication and excipient
 * details, applicant contacts with telephones and emails, application and cross-reference numbers,
 * submission and sequence details, forms, and material. Several appear as plural and singular
 * pairs side by side, such as ApplicantContacts and ApplicantContact, Telephones and Telephone,
 * and Emails and Email, while M11Forms is a separate property next to Form.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IMetadataEntryVariable
    {
        string Product { get; }
        string Substance { get; }
        string Indication { get; }
        string NovelExcipient { get; }
        string Excipient { get; }
        string USAdmin { get; }
        string USAdminProduct { get; }
        string ApplicantInformation { get; }
        string ID { get; }
        string CompanyName { get; }
        string SubmissionDescription { get; }
        string ApplicantContacts { get; }
        string ApplicantContact { get; }
        string ApplicantContactName { get; }
        string ApplicantContactType { get; }
        string Telephones { get; }
        string Telephone { get; }
        string Emails { get; }
        string Email { get; }
        string ApplicationSet { get; }
        string Application { get; }
        string ApplicationInformation { get; }
        string ApplicationNumber { get; }
        string CrossReferenceApplicationNumber { get; }
        string SubmissionInformation { get; }
        string SubmissionID { get; }
        string SequenceNumber { get; }
        string Form { get; }
        string M11Forms { get; }
        string Additional { get; }
        string Material { get; }
    }
}
