/*
 * Provides a base implementation of IMetadataVariable in which GetMetadataSortOrder and every
 * string property are virtual and throw NotImplementedException. A value can therefore only be
 * read from a derived class that overrides that member; any member left alone fails when it is
 * called instead of returning a default. The two list properties differ: they are get-only
 * auto-properties that this class never assigns, so they read as null unless overridden. No member
 * has a setter, so callers working through the interface can read values but never change them.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class MetadataVariable: IMetadataVariable
    {
        /// <summary>
        /// Maps a metadata key to a long used for ordering. Here every key, including null or an
        /// empty string, throws before it is examined, so any caller that sorts metadata needs a
        /// derived class that overrides this method.
        /// </summary>
        public virtual long GetMetadataSortOrder(string metadataKey) 
		{
            throw new NotImplementedException();
        }

        /// <summary>
        /// Substance, Excipient, Indication and NovelExcipient each come paired with a matching
        /// MetadataFolderName property, and Product's folder name follows the product group.
        /// Overriding one member of a pair does not supply the other, which still throws.
        /// </summary>
        public virtual string Substance { get { throw new NotImplementedException(); } }
        public virtual string Manufacturer { get { throw new NotImplementedException(); } }
        public virtual string SubstanceMetadataFolderName { get { throw new NotImplementedException(); } }

        /// <summary>
        /// DosageForm and DosageStrength each have a separate Temp variant. These are independent
        /// virtual members, so overriding one of them does not make its Temp variant readable.
        /// </summary>
        public virtual string Product { get { throw new NotImplementedException(); } }
        public virtual string ProductName { get { throw new NotImplementedException(); } }
        public virtual string DosageForm { get { throw new NotImplementedException(); } }
        public virtual string DosageFormTemp { get { throw new NotImplementedException(); } }
        public virtual string DosageStrength { get { throw new NotImplementedException(); } }
        public virtual string DosageStrengthTemp { get { throw new NotImplementedException(); } }
        public virtual string ProductMetadataFolderName { get { throw new NotImplementedException(); } }

        public virtual string AppendixMetadata { get { throw new NotImplementedException(); } }
        

        public virtual string Excipient { get { throw new NotImplementedException(); } }
        public virtual string ExcipientMetadataFolderName { get { throw new NotImplementedException(); } }

        public virtual string Indication { get { throw new NotImplementedException(); } }
        public virtual string IndicationMetadataFolderName { get { throw new NotImplementedException(); } }

        public virtual string NovelExcipient { get { throw new NotImplementedException(); } }
        public virtual string NovelExcipientMetadataFolderName { get { throw new NotImplementedException(); } }

        public virtual string ProductSuffixNumber { get { throw new NotImplementedException(); } }
        /// <summary>
        /// MetaDataIsInherited and Is32AAppendixMetadata are typed as string rather than bool, so
        /// this class applies no true or false conversion; callers must interpret whatever string
        /// an override returns.
        /// </summary>
        public virtual string MetaDataIsInherited { get { throw new NotImplementedException(); } }


        public virtual string Appendix32AMetadataFolderName { get { throw new NotImplementedException(); } }
        public virtual string Is32AAppendixMetadata { get { throw new NotImplementedException(); } }

        public virtual string NodeExtension { get { throw new NotImplementedException(); } }

        public virtual string DrugSubstance { get { throw new NotImplementedException(); } }
        public virtual string DrugProduct { get { throw new NotImplementedException(); } }
        public virtual string SummaryOfClinicalEfficacy { get { throw new NotImplementedException(); } }
        public virtual string FacilitiesAndEquipment { get { throw new NotImplementedException(); } }
        public virtual string AdvantitiousAgentsSafetyEvaluation { get { throw new NotImplementedException(); } }
        public virtual string ReportOfEfficacy { get { throw new NotImplementedException(); } }
        public virtual string ControlOfExcipient { get { throw new NotImplementedException(); } }

        /// <summary>
        /// The Node properties are separate members from the plain Substance, Product,
        /// Manufacturer, DosageForm, Indication and NovelExcipient getters, so each needs its own
        /// override.
        /// </summary>
        public virtual string	SubstanceNode { get { throw new NotImplementedException(); } }
	    public virtual string	ProductNode { get { throw new NotImplementedException(); } }
        public virtual string ManufacturerNode { get { throw new NotImplementedException(); } }
        public virtual string DosageFormNode { get { throw new NotImplementedException(); } }

        public virtual string	IndicationNode { get { throw new NotImplementedException(); } }
        public virtual string	NovelExcipientNode { get { throw new NotImplementedException(); } }

        public virtual string Title { get { throw new NotImplementedException(); } }
        public virtual string StudyId { get { throw new NotImplementedException(); } }
        public virtual string Category { get { throw new NotImplementedException(); } }
        public virtual string InfoType { get { throw new NotImplementedException(); } }
        public virtual string Value { get { throw new NotImplementedException(); } }
        public virtual string FileTag { get { throw new NotImplementedException(); } }

        public virtual string Property { get { throw new NotImplementedException(); } }

        public virtual string Country { get { throw new NotImplementedException(); } }

        public virtual string GalenicFormName { get { throw new NotImplementedException(); } }

        public virtual string CompanyName { get { throw new NotImplementedException(); } }

        public virtual string ApplicationNumber { get { throw new NotImplementedException(); } }

        public virtual string ApplicationType { get { throw new NotImplementedException(); } }

        public virtual string SubmissionType { get { throw new NotImplementedException(); } }

        public virtual string SequenceNumber { get { throw new NotImplementedException(); } }

        public virtual string ID { get { throw new NotImplementedException(); } }

        public virtual string SubmissionDescription { get { throw new NotImplementedException(); } }

        /// <summary>
        /// Many members here come in pairs with a matching Version property (contact type,
        /// telephone number type, application type, submission type and others). Each half of a
        /// pair throws on its own until it is overridden.
        /// </summary>
        public virtual string ContactType { get { throw new NotImplementedException(); } }
        public virtual string ContactTypeVersion { get { throw new NotImplementedException(); } }
        public virtual string ContactName { get { throw new NotImplementedException(); } }

        public virtual string Email { get { throw new NotImplementedException(); } }

        public virtual string TelephoneNumberType { get { throw new NotImplementedException(); } }
        public virtual string TelephoneNumberTypeVersion { get { throw new NotImplementedException(); } }

        public virtual string TelephoneNumber { get { throw new NotImplementedException(); } }

        public virtual string ApplicationContainingFiles { get { throw new NotImplementedException(); } }

        public virtual string ApplicationTypeVersion { get { throw new NotImplementedException(); } }

        public virtual string CrossReferenceApplication { get { throw new NotImplementedException(); } }
        public virtual string CrossReferenceApplicationType { get { throw new NotImplementedException(); } }
        public virtual string CrossReferenceApplicationTypeVersion { get { throw new NotImplementedException(); } }

        public virtual string CrossApplicationType { get { throw new NotImplementedException(); } }
        public virtual string CrossApplicationTypeVersion { get { throw new NotImplementedException(); } }

        public virtual string SubmissionID { get { throw new NotImplementedException(); } }
        public virtual string SubmissionTypeVersion { get { throw new NotImplementedException(); } }

        public virtual string SupplementEffectiveDateType { get { throw new NotImplementedException(); } }
        public virtual string SupplementEffectiveDateTypeVersion { get { throw new NotImplementedException(); } }

        public virtual string SubmissionSubType { get { throw new NotImplementedException(); } }
        public virtual string SubmissionSubTypeVersion { get { throw new NotImplementedException(); } }

        public virtual string FormType { get { throw new NotImplementedException(); } }
        public virtual string FormTypeVersion { get { throw new NotImplementedException(); } }

        public virtual string FormApplicationNumber { get { throw new NotImplementedException(); } }

        public virtual string File { get { throw new NotImplementedException(); } }

        public virtual string PrimaryApplicationNumber { get { throw new NotImplementedException(); } }
        public virtual string PrimaryApplicationKey { get { throw new NotImplementedException(); } }

        public virtual string PrimarySequenceNumber { get { throw new NotImplementedException(); } }
        public virtual string PrimarySubmissionKey { get { throw new NotImplementedException(); } }

        public virtual string ApplicationKey { get { throw new NotImplementedException(); } }
        public virtual string SubmissionKey { get { throw new NotImplementedException(); } }

        public virtual string PrimaryApplicationTypeDescription { get { throw new NotImplementedException(); } }

        public virtual string FormLocation { get { throw new NotImplementedException(); } }




        /// <summary>
        /// IssueDate, SubmissionDate, EDocDateTime and SequenceDate are also plain strings, so this
        /// class does no date parsing or format checking.
        /// </summary>
        public virtual string PromotionalMaterialAudienceType { get { throw new NotImplementedException(); } }
        public virtual string PromotionalMaterialAudienceTypeVersion { get { throw new NotImplementedException(); } }

        public virtual string PromotionalMaterialDocType { get { throw new NotImplementedException(); } }
        public virtual string PromotionalMaterialDocTypeVersion { get { throw new NotImplementedException(); } }

        public virtual string PromotionalMaterialType { get { throw new NotImplementedException(); } }
        public virtual string PromotionalMaterialTypeVersion { get { throw new NotImplementedException(); } }

        public virtual string MaterialID { get { throw new NotImplementedException(); } }
        public virtual string IssueDate { get { throw new NotImplementedException(); } }
        public virtual string MaterialProperties { get { throw new NotImplementedException(); } }

        /// <summary>
        /// The Mapping properties and the two properties after them are also plain string getters.
        /// How a returned string is split or applied is left to whatever reads it.
        /// </summary>
        public virtual string SubmissionTypeSubTypeMapping { get { throw new NotImplementedException(); } }
        public virtual string ApplicationTypeSubmissionTypeMapping { get { throw new NotImplementedException(); } }
        public virtual string SubmissionSupplementEffectiveDateTypeMapping { get { throw new NotImplementedException(); } }
        public virtual string FormLocationFormTypeMapping { get { throw new NotImplementedException(); } }
        public virtual string GroupedSubmissionsLimitaionMapping { get { throw new NotImplementedException(); } }
        public virtual string SubmissionIDElement { get { throw new NotImplementedException(); } }
        public virtual string SupplementEffectiveDateTypeAttr { get { throw new NotImplementedException(); } }
        public virtual string SubmissionSubTypesOnlyAllowedOnce { get { throw new NotImplementedException(); } }

        /// <summary>
        /// These upper-case names look like constants, but they are virtual instance properties
        /// that throw here. They are not compile-time constants, so they cannot be used as case
        /// labels or attribute arguments.
        /// </summary>
        public virtual string FORM_FDA_1517_TYPE { get { throw new NotImplementedException(); } }
        public virtual string FORM_FDA_356H_TYPE { get { throw new NotImplementedException(); } }
        public virtual string SUBMISSION_TYPE_PROMOTIONAL_LABELING_ADVERTISING { get { throw new NotImplementedException(); } }
        public virtual string APPLICANT_CONTACT_TYPE_PROMOTIONAL { get { throw new NotImplementedException(); } }
        public virtual string APPLICATION_TYPE_SAFETY_ISSUE_FDA_USE_ONLY { get { throw new NotImplementedException(); } }
        public virtual string APPLICATION_TYPE_IDE { get { throw new NotImplementedException(); } }
        public virtual string APPLICATION_TYPE_PMA { get { throw new NotImplementedException(); } }
        public virtual string APPLICATION_TYPE_510k { get { throw new NotImplementedException(); } }

        public virtual string ApplicantContacts { get { throw new NotImplementedException(); } }
        public virtual string Forms { get { throw new NotImplementedException(); } }
        public virtual string SubmissionDate { get { throw new NotImplementedException(); } }
        public virtual string Type { get { throw new NotImplementedException(); } }

        public virtual string RelatedSequence { get { throw new NotImplementedException(); } }

        public virtual string NEW_DRUG_APPLICATION { get { throw new NotImplementedException(); } }
        public virtual string ABBREVIATED_NEW_DRUG_APPLICATION { get { throw new NotImplementedException(); } }
        public virtual string BIOLOGICS_LICENSE_APPLICATION { get { throw new NotImplementedException(); } }
        public virtual string INVESTIGATIONAL_NEW_DRUG_APPLICATION { get { throw new NotImplementedException(); } }
        public virtual string MASTER_FILE { get { throw new NotImplementedException(); } }

        public virtual string Application { get { throw new NotImplementedException(); } }
        public virtual string Applicant { get { throw new NotImplementedException(); } }
        public virtual string Procedure { get { throw new NotImplementedException(); } }
        public virtual string Sequence { get { throw new NotImplementedException(); } }
        public virtual string Language { get { throw new NotImplementedException(); } }
        public virtual string DocType { get { throw new NotImplementedException(); } }
        public virtual string EDocCode { get { throw new NotImplementedException(); } }
        public virtual string EDocId { get { throw new NotImplementedException(); } }
        public virtual string EDocRefId { get { throw new NotImplementedException(); } }
        public virtual string EDocDateTime { get { throw new NotImplementedException(); } }

        public virtual string UnifiedCountryCode { get { throw new NotImplementedException(); } }
        public virtual string CodeListId { get { throw new NotImplementedException(); } }
        public virtual string RegistrationNumberId { get { throw new NotImplementedException(); } }
        public virtual string ApplicationId { get { throw new NotImplementedException(); } }
        public virtual string RegistrationKindCode { get { throw new NotImplementedException(); } }
        public virtual string ChecksumType { get { throw new NotImplementedException(); } }

        /// <summary>
        /// These two get-only auto-properties have no initializer, and no constructor assigns them.
        /// They are therefore null on this class, and callers that enumerate them without an
        /// override get a NullReferenceException.
        /// </summary>
        public virtual System.Collections.Generic.IList<string> HidableMetadata { get; }
        public virtual System.Collections.Generic.IList<string> AutoCompleteMetadata { get; }

        /// <summary>
        /// The expression-bodied getters from here to the end behave the same way as the
        /// block-bodied ones above: each read throws unless a derived class overrides it.
        /// </summary>
        public virtual string Identifier => throw new NotImplementedException();

        public virtual string ApplicantID => throw new NotImplementedException();

        public virtual string ApplicantName => throw new NotImplementedException();

        public virtual string LeadNMRAType => throw new NotImplementedException();

        public virtual string SequenceType => throw new NotImplementedException();

        public virtual string SequenceDes => throw new NotImplementedException();

        public virtual string SequenceDate => throw new NotImplementedException();
    }
}
