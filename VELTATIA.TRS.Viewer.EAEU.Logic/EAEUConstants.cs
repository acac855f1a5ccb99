/*
 * Holds string constants in three groups. EAEUConstants holds element and field names along with
 * template names; TemplateNameOutlineTree is the default template name for the template lookups in
 * EAEUTemplateIds. LeafEAEUAttributeConstants holds readable labels that mostly pair with
 * EAEUConstants members of the same name, for example DrugRegistrationDocCode becomes "Drug
 * Registration Document Code". EAEUMetadataConstants holds lowercase hyphenated metadata keys.
 * Members declared static rather than const can be reassigned at run time, and they can't be used
 * as switch case labels or attribute arguments.
 */
namespace VELTATIA.TRS.Viewer.EAEU.Logic
{
    /// <summary>
    /// Every field here is a public static string whose value is the field's own name, except where
    /// a value below differs.
    /// </summary>
    public class EAEUConstants
    {
        public EAEUConstants() { }
         public static string EDocCode = "EDocCode";
         public static string EDocId = "EDocId";
        public static string RegistrationDossierDocDetails = "RegistrationDossierDocDetails";
        public static string DocId = "DocId";
        public static string DocName = "DocName";
        public static string LeafPath = "LeafPath";
        public static string DrugRegistrationDocCode = "DrugRegistrationDocCode";
        public static string DrugRegistrationDocName = "DrugRegistrationDocName";
        public static string DocCopyBinaryText = "DocCopyBinaryText";
        public static string SubmissionSequence = "SubmissionSequence";
        public static string OperationAtribute = "OperationAtribute";
        public static string EDocRefId = "EDocRefId";
        public static string EDocDateTime = "EDocDateTime";
        public static string UnifiedCountryCode = "UnifiedCountryCode";
        public static string RegistrationNumberId = "RegistrationNumberId";
        public static string ApplicationId = "ApplicationId";
        public static string RegistrationKindCode = "RegistrationKindCode";
        public static string DrugRegistrationFileCode = "DrugRegistrationFileCode";
        public static string DrugRegistrationFileName = "DrugRegistrationFileName";
        public static string RegistrationFileIndicator = "RegistrationFileIndicator";
        public static string DocValidityDate = "DocValidityDate";
        public static string BusinessEntityName = "BusinessEntityName";
        public static string DrugAttributeEnumText = "DrugAttributeEnumText";
        public static string DrugAttributeKindEnumCode = "DrugAttributeKindEnumCode";
        public static string AttributeKindName = "AttributeKindName";
        public static string DocCreationDate = "DocCreationDate";
        public static string AnyDetails = "AnyDetails";
        /// <summary>
        /// This value starts with a lowercase letter, unlike the field name, so comparisons that
        /// care about case need this exact spelling.
        /// </summary>
        public static string MediaTypeCode = "mediaTypeCode";
        /// <summary>
        /// These two values differ only by the "-env" suffix, so a match by prefix or substring on
        /// the first one also matches the second.
        /// </summary>
        public static string EAEU_EAEUENV = "eaeu-eaeuenv";
        public static string EAEU_EAEUENV_ENV = "eaeu-eaeuenv-env";
        /// <summary>
        /// The checksum values here are uppercase tokens that differ from the field names, unlike
        /// most members of this class.
        /// </summary>
        public static string CheckSum = "CHECKSUMM";
        public static string CheckSumType = "CHECK_ALG";
        /// <summary>
        /// These values are compared against the Name element that EAEUTemplateIds.LoadTemplate
        /// reads from each template file.
        /// </summary>
        public static string TemplateNameOutlineTree = "OutlineTree";
        public static string TemplateNameMetadata = "Metadata";
        /// <summary>
        /// This has the same value as AttributeKindName above, so the two cannot be told apart once
        /// only the value is known.
        /// </summary>
        public static string TemplateNameAttributeKindName = "AttributeKindName";
        public static string TemplateNameFileIndicator = "FileIndicator";
		public static string TemplateNameEAEUMetadata32 = "EAEUMetadata32";
        public static string DrugProductName = "DrugProductName";
        public static string ManufacturerName = "ManufacturerName";
        public static string ActiveSubstanceName = "ActiveSubstanceName";
        public static string IndicationText = "IndicationText";
        /// <summary>
        /// These values contain spaces, unlike the names, so they cannot be built from the field
        /// name.
        /// </summary>
        public static string DosageForm = "Dosage Form";
        public static string DosageStrength = "Dosage Strength";
        public static string AuxiliarySubstanceName = "AuxiliarySubstanceName";
        public static string NovelExcipient = "Novel Excipient";
    }

    /// <summary>
    /// Maps the same fields to readable labels, such as RegistrationFileIndicator to "File
    /// Indicator" and AnyDetails to "XML Document".
    /// </summary>
    public class LeafEAEUAttributeConstants
    {
        public LeafEAEUAttributeConstants() { }
        public const string DrugRegistrationDocCode = "Drug Registration Document Code";
        public const string DrugRegistrationDocName = "Drug Registration Document Name";
        public const string DrugRegistrationFileCode = "Drug Registration File Code";
        public const string DrugRegistrationFileName = "Drug Registration File Name";
        public const string RegistrationFileIndicator = "File Indicator";
         public const string DocValidityDate = "Validity Date";
        public const string BusinessEntityName = "Business Entity Name";
        public const string DrugAttributeEnumText = "Drug Attribute Enum Text";
        public const string AnyDetails = "XML Document";
        public const string DocumentName = "Document Name";
        public const string DocumentDescription = "Document Description";
        public const string DocumentTypeName = "Document Type Name";
        public const string DocumentTypeCode = "Document Type Code";
        public const string CreationDate = "Creation Date";
        public const string DocId = "Document ID";
        /// <summary>
        /// DocName and DocumentName both hold "Document Name", so looking up a member from this
        /// label is ambiguous.
        /// </summary>
        public const string DocName = "Document Name";
        /// <summary>
        /// The checksum labels are static, not const, and are lowercase hyphenated strings rather
        /// than spaced words.
        /// </summary>
        public static string CheckSum = "checksum";
        public static string CheckSumType = "checksum-type";
        public const string ContentType = "ContentType";
        public static string ActiveSubstanceName = "Active Substance Name";
        public static string AuxiliarySubstanceName = "Auxiliary Substance Name";
        public static string DrugProductName = "Drug Product Name";
        public static string IndicationText = "Indication Text";
        public static string ManufacturerName = "Manufacturer Name";
    }

    /// <summary>
    /// The hyphenated lowercase keys here name the same envelope values that EAEURegion exposes as
    /// properties, for example sequence-number and SequenceNumber.
    /// </summary>
    public class EAEUMetadataConstants
    {
        public const string ElectronicDocumentID = "electronic-document-id";
        public const string ElectronicDocumentReferenceID = "electronic-document-reference-id";
        public const string ElectronicDocumentCreatedDateTime = "electronic-document-created-datetime";
        public const string ApplicationID = "application-id";
        public const string CountryCode = "country-code";
        public const string RegistrationNumber = "registration-number";
        public const string ProcedureType = "procedure-type";
        public const string SequenceNumber = "sequence-number";
    }
}
