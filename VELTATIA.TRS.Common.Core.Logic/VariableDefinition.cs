using VELTATIA.TRS.Common.Core.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// One part of a publication variable's placeholder, such as {VN:05}: its kind, the name its
    /// value is stored under when a match is split, and the pattern it contributes to the
    /// placeholder's regular expression. Subclasses set the three fields in their constructors.
    /// </summary>
    public abstract class VariableDefinition
    {
        #region Patterns

        /// <summary>
        /// Letters, digits, underscores, whitespace and hyphens, at least one.
        /// </summary>
        public string AlphaNumericWhitespaceUnderscoreHyphen { get; } = @"[\w\s-]+";

        /// <summary>
        /// Any characters, at least one, as few as the rest of the placeholder allows.
        /// </summary>
        public string OneOrMoreAnything { get; } = @".+?";

        /// <summary>
        /// At least one character, where a quote counts only when escaped as \'; used between the
        /// quotes of a name='value' part.
        /// </summary>
        public string OneOrMoreAnythingNonUnescapedQuotes { get; } = @"(?:[^'\\]|\\.)+";

        #endregion

        protected VariableDefinitionType _type;
        protected string _varName;
        protected string _regex;

        public virtual VariableDefinitionType Type => _type;

        public virtual string VariableName => _varName;

        public virtual string Regex => _regex;
    }
}
