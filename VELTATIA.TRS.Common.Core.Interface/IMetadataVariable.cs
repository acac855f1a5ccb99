using VELTATIA.TRS.Common.Data.Domain;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Metadata names and constants supplied by the implementation.
    /// </summary>
    public interface IMetadataVariable
    {
        /// <summary>
        /// Sort order for the metadata key.
        /// </summary>
        long GetMetadataSortOrder(string metadataKey);

        /// <summary>
        /// Gets the value of substance folder node's metadata PUBLIC-Substance.
        /// </summary>
        /// <value>The value of substance folder node's metadata.</value>
        String Substance { get;}

        /// <summary>
        /// Gets the value of substance folder node's metadata.
        /// </summary>
        /// <value>The value of substance folder node's metadata.</value>
        String Manufacturer { get;}

        /// <summary>
        /// Gets the name of the Aggregate (submission content) type metadata folder, which is used when adding a Substance folder to the ICH metadata.
        /// It's "drug-substance" in version 1.4.
        /// </summary>
        /// <value>The Aggregate metadata folder name.</value>
        String SubstanceMetadataFolderName { get;}

        /// <summary>
        /// Names of metadata keys; the values come from the implementation.
        /// </summary>
        String Product { get; }

        String ProductName { get; }

        String DosageForm { get; }

        /// <summary>
        /// Temp variants sit beside the dosage names.
        /// </summary>
        String DosageFormTemp { get; }

        String DosageStrength { get; }

        String DosageStrengthTemp { get; }

        /// <summary>
        /// Gets the name of the Aggregate (submission content) type metadata folder, which is used when adding a Product folder to the ICH metadata.
        /// It's "drug-product" in version 1.4.
        /// </summary>
        /// <value>The Aggregate metadata folder name.</value>
        /// <value>
        /// The product metadata folder name.
        /// </value>
        String ProductMetadataFolderName { get;}

        /// <summary>
        /// Names the appendix metadata.
        /// </summary>
        String AppendixMetadata { get; }

        String Excipient { get; }

        String ExcipientMetadataFolderName { get; }

        String Indication { get; }

        String IndicationMetadataFolderName { get; }

        String NovelExcipient { get; }

        String NovelExcipientMetadataFolderName { get; }

        /// <summary>
        /// Gets the value of Product Number in metadata folder node.
        /// It's "PUBLIC-ProdNo" now.
        /// </summary>
        /// <value>The metadata name of Product Number.</value>
        String ProductSuffixNumber { get; }

        /// <summary>
        /// Associates this node group with a given component type.
        /// </summary>
        String MetaDataIsInherited { get; }

        /// <summary>
        /// Names for the appendix folders.
        /// </summary>
        String Appendix32AMetadataFolderName { get; }

        String Is32AAppendixMetadata { get; }

        /// <summary>
        /// Name of node extension metadata.
        /// </summary>
        String NodeExtension { get; }

        /// <summary>
        /// Section name constants.
        /// </summary>
        String DrugSubstance { get; }

        String DrugProduct { get; }

        String SummaryOfClinicalEfficacy { get; }

        String FacilitiesAndEquipment { get; }

        String AdvantitiousAgentsSafetyEvaluation { get; }

        String ReportOfEfficacy { get; }

        String ControlOfExcipient { get; }

        /// <summary>
        /// Node names used in the metadata tree.
        /// </summary>
        string SubstanceNode { get; }

        string ProductNode { get; }

        string ManufacturerNode { get; }

        String DosageFormNode { get; }

        String IndicationNode { get; }

        String NovelExcipientNode { get; }

        /// <summary>
        /// Element and attribute names of leaves.
        /// </summary>
        String Title { get; }

        String StudyId { get; }

        /// <summary>
        /// Column names used by leaf metadata.
        /// </summary>
        String Category { get; }
        String InfoType { get; }
        String Value { get; }
        String FileTag { get; }

        String Property { get; }

        /// <summary>
        /// Country metadata names.
        /// </summary>
        String Country { get; }
        String GalenicFormName { get; }

        /// <summary>
        /// Regional metadata names.
        /// </summary>
        String CompanyName { get; }

        String ApplicationNumber { get; }

        String ApplicationType { get; }

        String SubmissionType { get; }

        String SequenceNumber { get; }

        String ID { get; }

        String SubmissionDescription { get; }

        /// <summary>
        /// Contact names, each paired with a Version variant.
        /// </summary>
        String ContactType { get; }

        String ContactTypeVersion { get; }

        String ContactName { get; }

        String Email { get; }

        String TelephoneNumberType { get; }

        String TelephoneNumberTypeVersion { get; }

        String TelephoneNumber { get; }

        /// <summary>
        /// Type of the application.
        /// </summary>
        String Type { get; }

        String ApplicationContainingFiles { get; }

        String ApplicationTypeVersion { get; }

        String CrossReferenceApplication { get; }

        String CrossReferenceApplicationType { get; }

        String CrossReferenceApplicationTypeVersion { get; }

        /// <summary>
        /// Cross reference names, each with a Version variant.
        /// </summary>
        String CrossApplicationType { get; }

        String CrossApplicationTypeVersion { get; }

        String SubmissionID { get; }

        String SubmissionTypeVersion { get; }

        String SupplementEffectiveDateType { get; }

        String SupplementEffectiveDateTypeVersion { get; }

        String SubmissionSubType { get; }

        String SubmissionSubTypeVersion { get; }

        /// <summary>
        /// Form names, each with a Version variant.
        /// </summary>
        String FormType { get; }

        String FormTypeVersion { get; }

        String FormApplicationNumber { get; }

        String File { get; }

        /// <summary>
        /// Keys of the primary and current application and submission.
        /// </summary>
        String PrimaryApplicationNumber { get; }

        String PrimaryApplicationKey { get; }

        String PrimarySequenceNumber { get; }

        String PrimarySubmissionKey { get; }

        String ApplicationKey { get; }

        String SubmissionKey { get; }

        String PrimaryApplicationTypeDescription { get; }

        String FormLocation { get; }

        /// <summary>
        /// Promotional material names, each with a Version variant.
        /// </summary>
        String PromotionalMaterialAudienceType { get; }

        String PromotionalMaterialAudienceTypeVersion { get; }

        String PromotionalMaterialDocType { get; }

        String PromotionalMaterialDocTypeVersion { get; }

        String PromotionalMaterialType { get; }

        String PromotionalMaterialTypeVersion { get; }

        String MaterialID { get; }

        String IssueDate { get; }

        String MaterialProperties { get; }
        /// <summary>
        /// Names of mapping tables between types.
        /// </summary>
        String SubmissionTypeSubTypeMapping { get; }
        String ApplicationTypeSubmissionTypeMapping { get; }
        String SubmissionSupplementEffectiveDateTypeMapping { get; }
        String FormLocationFormTypeMapping { get; }
        String GroupedSubmissionsLimitaionMapping { get; }

        String SubmissionIDElement { get; }

        String SupplementEffectiveDateTypeAttr { get; }
        String SubmissionSubTypesOnlyAllowedOnce { get; }
        /// <summary>
        /// Fixed type values compared against metadata.
        /// </summary>
        string FORM_FDA_1517_TYPE { get; }
        String FORM_FDA_356H_TYPE { get; }
        String SUBMISSION_TYPE_PROMOTIONAL_LABELING_ADVERTISING { get; }
        String APPLICANT_CONTACT_TYPE_PROMOTIONAL { get; }
        String APPLICATION_TYPE_SAFETY_ISSUE_FDA_USE_ONLY { get; }
        String APPLICATION_TYPE_IDE { get; }
        String APPLICATION_TYPE_PMA { get; }
        String APPLICATION_TYPE_510k { get; }
        /// <summary>
        /// Group element names.
        /// </summary>
        String ApplicantContacts { get; }
        String Forms { get; }


        /// <summary>
        /// Metadata names for other regions.
        /// </summary>
        string SubmissionDate { get; }
        string Application { get; }
        string Applicant { get; }
        string Procedure { get; }
        string Sequence { get; }
        string Language { get; }
        string DocType { get; }
        string EDocCode { get; }
        string EDocId { get; }
        string EDocRefId { get; }
        string EDocDateTime { get; }
        string UnifiedCountryCode { get; }
        string CodeListId { get; }
        string RegistrationNumberId { get; }
        string ApplicationId { get; }
        string RegistrationKindCode { get; }
        string ChecksumType { get; }
        string RelatedSequence { get; }
        string Identifier { get; }
        string ApplicantID { get; }
        string ApplicantName { get; }
        string LeadNMRAType { get; }
        string SequenceType { get; }
        string SequenceDes { get; }
        string SequenceDate { get; }

        /// <summary>
        /// Metadata names that may be hidden.
        /// </summary>
        IList<string> HidableMetadata { get; }
        /// <summary>
        /// Metadata names offered for autocompletion.
        /// </summary>
        IList<string> AutoCompleteMetadata { get; }
    }
}
