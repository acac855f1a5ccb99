/*
 * Holds the literal element and attribute names used for profile XML. Each value is a lowercase,
 * hyphenated string, and XML names are case-sensitive, so changing a value changes which names in
 * the XML match.
 */
namespace VELTATIA.TRS.Common.Core.Interface.Constants
{
    public class ProfileXmlAttributes
    {
        public const string PROPERTIES = "properties";
        public const string REGION = "region";
        public const string VERSION = "version";
        public const string AGENCY_DEFINED = "agency-defined";
        public const string LANGUAGE = "language";
        public const string PUBLIC = "public";
        public const string DEFAULT = "default";
        public const string DESCRIPTION = "description";
        /// <summary>
        /// CATEGORIES and CATEGORY differ only by the plural, as do RULES and RULE and CLASS_NAMES
        /// and CLASS_NAME, so take care to pick the right constant.
        /// </summary>
        public const string CATEGORIES = "categories";
        public const string CATEGORY = "category";
        public const string NAME = "name";
        public const string TITLE = "title";
        public const string RULES = "rules";
        public const string RULE = "rule";
        public const string CODE = "code";
        public const string DEFAULT_CHECKED = "default-checked";
        public const string SEVERITY = "severity";
        /// <summary>
        /// SEVERITY_ID is a separate name from SEVERITY; its value adds the -id suffix.
        /// </summary>
        public const string SEVERITY_ID = "severity-id";
        public const string CLASS_NAMES = "class-names";
        public const string CLASS_NAME = "class-name";
        public const string FOREIGN_LANGUAGE_CHECK = "foreign-language-check";
        public const string NODE_IN_RANGE_CHECK = "node-in-range-check";
        public const string APPLICATION_FORM_CHECK = "application-form-check";
        public const string EXCLUDED_SECTIONS = "excluded-sections";
        public const string EXCLUDED_DOCUMENT_TYPES = "excluded-document-types";
    }
}
