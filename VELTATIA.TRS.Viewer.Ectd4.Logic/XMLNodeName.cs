/*
 * Holds only the constant element names that the eCTD 4 reader compares against, so there is no
 * state.
 */
namespace VELTATIA.TRS.Viewer.Ectd4.Logic
{
    /// <summary>
    /// Element names of the eCTD 4 (HL7 RPS) submission unit message.
    /// </summary>
    public static class XMLNodeName
    {
        public const string APPLICATION = "application";
        /// <summary>
        /// code and codeSystem repeat the same text as EctdConstant.CODE and
        /// EctdConstant.CODESYSTEM.
        /// </summary>
        public const string CODE = "code";
        public const string CODESYSTEM = "codeSystem";
        public const string COMPONENT = "component";
        /// <summary>
        /// componentOf1 keeps its trailing digit as part of the element name.
        /// </summary>
        public const string COMPONENTOF1 = "componentOf1";
        public const string CONTEXTOFUSE = "contextOfUse";
        public const string DERIVEDFROM = "derivedFrom";
        /// <summary>
        /// In HL7 V3, code, codeSystem and displayName are also attribute names on coded values.
        /// </summary>
        public const string DISPLAYNAME = "displayName";
        public const string DOCUMENT = "document";
        public const string ID = "id";
        public const string ITEM = "item";
        public const string KEYWORD = "keyword";
        public const string KEYWORDDEFINITION = "keywordDefinition";
        public const string PRIORITYNUMBER = "priorityNumber";
        public const string REFERENCEDBY = "referencedBy";
        public const string RELATEDCONTEXTOFUSE = "relatedContextOfUse";
        public const string REPLACEMENTOF = "replacementOf";
        public const string SEQUENCENUMBER = "sequenceNumber";
        public const string STATUSCODE = "statusCode";
        public const string SUBMISSIONUNIT = "submissionUnit";
        public const string TITLE = "title";
        public const string TYPECODE = "typeCode";
        /// <summary>
        /// The name "value" as used by keyword and coded-value elements.
        /// </summary>
        public const string VALUE = "value";
    }
}
