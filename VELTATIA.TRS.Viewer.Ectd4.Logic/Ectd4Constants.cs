/*
 * Holds string constants for the eCTD 4 logic: XML element and attribute local names, keyword code
 * values, study-data short names, and two nested groups of leaf-operation and metadata names.
 * Because they are const, the values are copied into calling code at compile time, so a change
 * takes effect only in assemblies rebuilt against this one.
 */
namespace VELTATIA.TRS.Viewer.Ectd4.Logic
{
    public class Ectd4Constants
    {
        #region xml element and attribute names

        /// <summary>
        /// The repository uses CODE both as the child element name and as the attribute name read
        /// from that element, so changing it changes both lookups.
        /// </summary>
        public const string CODE = "code";
        public const string DESCRIPTION = "description";
        /// <summary>
        /// These PascalCase names differ in style from the camelCase ones around them. LocalName
        /// comparisons with Equals are case-sensitive, so the exact casing must be kept.
        /// </summary>
        public const string COLUMNREF = "ColumnRef";
        public const string SIMPLECODELIST = "SimpleCodeList";
        public const string IDENTIFICATION = "Identification";
        public const string SHORTNAME = "ShortName";
        public const string LONGNAME = "LongName";
        public const string TERMNAME = "TermName";
        public const string CANNONICAL_VERSION_URI = "CanonicalVersionUri";
        /// <summary>
        /// The repository filters on the literal contextOfUse rather than on this constant, so
        /// editing the value here would not change that filter.
        /// </summary>
        public const string CONTEXT_TOF_USE = "contextOfUse";
        public const string DEVICE = "device";
        public const string ROOT = "root";
        public const string CODESYSTEM = "codeSystem";
        public const string ITEM = "item";
        public const string ID = "id";
        public const string SUBMISSION_REFERENCE = "submissionReference";
        public const string COMPONENT_OF = "componentOf";
        public const string COMPONENT_OF1 = "componentOf1";
        public const string APPLICATION = "application";
        public const string SEQUENCE_NUMBER = "sequenceNumber";
        public const string SUBMISSION = "submission";
        public const string ROW = "Row";
        /// <summary>
        /// VALUE holds the lowercase value and is separate from SIMPLE_VALUE; under case-sensitive
        /// matching the two are not interchangeable.
        /// </summary>
        public const string VALUE = "value";
        public const string SIMPLE_VALUE = "SimpleValue";
        public const string SUBMISSION_UNIT = "submissionUnit";
        public const string COMPONENT = "component";
        public const string DERIVED_FROM = "derivedFrom";
        public const string DOCUMENT = "document";
        public const string TITLE = "title";
        public const string REFERENCED_BY = "referencedBy";
        public const string KEYWORD = "keyword";
        public const string DOCUMENT_REFERENCE = "documentReference";
        public const string STATUS_CODE = "statusCode";
        public const string REPLACEMENT_OF = "replacementOf";
        public const string TYPE_CODE = "typeCode";
        public const string RELATED_CONTEXT_OF_USE = "relatedContextOfUse";
        public const string INTEGRITY_CHECK_ALGORITHM = "integrityCheckAlgorithm";
        public const string INTEGRITY_CHECK = "integrityCheck";
        public const string CATEGORY_EVENT = "categoryEvent";
        public const string KEYWORD_DEFINITION = "keywordDefinition";
        public const string DISPLAY_NAME = "displayName";
        public const string REFERENCED = "reference";
        public const string REFR = "REFR";
        public const string HOLDER = "holder";
        public const string APPLICANT = "applicant";
        public const string SPONSOR_ORGANIZATION = "sponsorOrganization";
        public const string NAME = "name";
        public const string PART = "part";
        public const string CALLBACK_CONTACT = "callBackContact";
        public const string CONTACT_PARTY = "contactParty";
        public const string CONTACT_PERSON = "contactPerson";
        public const string AS_AGENT = "asAgent";
        public const string REPRESENTED_ORGANIZATION = "representedOrganization";
        public const string TELECOM = "telecom";
        public const string CAPABILITIES = "capabilities";
        public const string USE = "use";
        public const string TEL = "tel";
        public const string MAIL_TO = "mailto";
        public const string TYPE = "type";
        public const string QUALIFIER = "qualifier";
        public const string CharacterSet = "charset";
        public const string Language = "language";
        /// <summary>
        /// From here on, most entries are keyword code values rather than element names.
        /// </summary>
        public const string DOCUMENT_TYPE_KEYWORK = "ich_document_type";
        public const string SITE_ID_KEYWORK = "ich_keyword_type_10";
        public const string STUDY_GROUP_ORDER_KEYWORK = "ich_study_group_order";
        public const string GROUP_TITLE_KEYWORK = "ich_keyword_type_11";
        public const string ICH_ELNEREN_KEYWORK = "ich_keyword_type_8";
        public const string ICH_SPECIES = "ich_species";
        public const string ICH_ROUTE = "ich_route";
        public const string ICH_DURATION = "ich_duration";
        public const string ICH_TYPE_OF_CONTROL = "ich_type_of_control";
        public const string ICH_INDICATION = "ich_keyword_type_1";
        public const string PRIORITYNUMBER = "priorityNumber";
        public const string SORTORDER = "sortOrder";
        public const string EXTENSION = "extension";
        /// <summary>
        /// ICH_GROUPTITLE, ICH_DOCUMENENT_TYPE, ICH_STUDY_GROUP_ORDER and ICH_SITE_ID repeat the
        /// values of the four KEYWORK constants above. For example, SITE_ID_KEYWORK and ICH_SITE_ID
        /// both hold ich_keyword_type_10, so a change to one must be made to its twin to keep them
        /// equal.
        /// </summary>
        public const string ICH_GROUPTITLE = "ich_keyword_type_11";
        public const string ICH_DOCUMENENT_TYPE = "ich_document_type";
        public const string ICH_STUDY_GROUP_ORDER = "ich_study_group_order";
        public const string ICH_SITE_ID = "ich_keyword_type_10";
        public const string REASON_CODE = "reasonCode";
        public const string APPLICATION_REFERENCE = "applicationReference";
        public const string UPDATE_MODE = "updateMode";
        public const string CONFIDENTIALITYCODE = "confidentialityCode";
        /// <summary>
        /// These short names use hyphens, unlike the underscore-separated jp_ codes the repository
        /// rewrites, and the parentheses are part of the value.
        /// </summary>
        public const string STUDYCATEGORY_SHORTNAME = "jp-study-data-category";
        public const string ANALYSISTYPE_SHORTNAME = "jp-analysis-type";
        public const string TERMINOLOGYTABULATION_SHORTNAME = "jp-terminology(tabulation)";
        public const string TERMINOLOGYANALYSIS_SHORTNAME = "jp-terminology(analysis)";


        #endregion

        /// <summary>
        /// Nested holder for leaf-operation values, reached as Ectd4Constants.LeafOperation; all
        /// five values are lowercase.
        /// </summary>
        public class LeafOperation
        {
            //new, delete, replace, reuse, reactive
            public const string New = "new"; //新規登録
            public const string Delete = "delete"; //削除
            public const string Replace = "replace"; //置換
            public const string Reuse = "reuse"; //維持
            public const string Reactive = "reactive"; //再掲載
        }
        /// <summary>
        /// Nested holder for metadata names, reached as Ectd4Constants.MetadataNameConts.
        /// </summary>
        public class MetadataNameConts
        {
            public const string Product = "product";
            /// <summary>
            /// The embedded space is part of the value, so dosage form must be matched with it.
            /// </summary>
            public const string DosageForm = "dosage form";
            public const string Container = "container";
            public const string Descriptor = "descriptor";
            public const string Facility = "facility";
            /// <summary>
            /// Component holds the same text as Ectd4Constants.COMPONENT but is a separate
            /// constant, so the two must be edited together to stay equal.
            /// </summary>
            public const string Component = "component";
        }
    }
}
