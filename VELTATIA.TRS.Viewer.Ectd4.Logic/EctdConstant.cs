/*
 * Holds only string and char constants, so there is no state and no order of calls to keep.
 */
namespace VELTATIA.TRS.Viewer.Ectd4.Logic
{
    /// <summary>
    /// Names of the eCTD 4 leaf attributes the viewer keeps, and the separators it builds paths and descriptions with.
    /// </summary>
    public static class EctdConstant
    {
        public const string CHARSET = "charset";
        public const string CODE = "code";
        public const string CODESYSTEM = "codeSystem";
        public const string COLON = ":";
        /// <summary>
        /// A relative path prefix that points to the parent folder.
        /// </summary>
        public const string CURRENT_PARENT_DIRCTORY = "../";
        public const string DESCRIPTION = "description";
        public const string EXTENSION = "extension";
        public const string INTEGRITYCHECK = "integrityCheck";
        public const string INTEGRITYCHECKALGORITHM = "integrityCheckAlgorithm";
        public const string LANGUAGE = "language";
        /// <summary>
        /// The lower-case English language code.
        /// </summary>
        public const string LC_ENGLISH = "en";
        public const string OPERATION = "operation";
        public const string PERIOD = ".";
        public const string PRIORITYNUMBER = "priorityNumber";
        public const string TEXT = "text";
        public const string TITLE = "title";
        /// <summary>
        /// A fixed typeCode value, written upper-case.
        /// </summary>
        public const string TYPECODE_REFR = "REFR";
        public const string UNDER_SCORE = "_";
        public const string UPDATEMODE = "updateMode";
        public const string WHITESPACE = " ";
        /// <summary>
        /// The same period as PERIOD, typed as a char for APIs that take single characters, such as
        /// Split.
        /// </summary>
        public const char PERIOD_CHAR = '.';
    }
}
