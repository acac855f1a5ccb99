using VELTATIA.TRS.Common.Core.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// The first part of every placeholder: the variable's identifier, such as VN in {VN:05}.
    /// When the variable takes a number format, the pattern also accepts it as an optional
    /// ":digits" part (a leading '-' allowed), which the split later files under NumberFormat.
    /// </summary>
    public class IdentifierVariableDefinition : VariableDefinition
    {
        private readonly PubVariable _owner;

        public string IdentifierVarName { get; } = "Identifier";

        /// <summary>
        /// Without an owner the definition only gives the name its value is stored under.
        /// </summary>
        public IdentifierVariableDefinition()
        {
            _type = VariableDefinitionType.Identifier;
            _varName = IdentifierVarName;
            _regex = AlphaNumericWhitespaceUnderscoreHyphen;
        }

        public IdentifierVariableDefinition(PubVariable owner) : this()
        {
            _owner = owner;
        }

        /// <summary>
        /// The owner's identifier, escaped; read when the pattern is built, after the owner's
        /// other definitions have been added.
        /// </summary>
        public override string Regex
        {
            get
            {
                if (_owner == null)
                {
                    return _regex;
                }

                var identifier = System.Text.RegularExpressions.Regex.Escape(_owner.Identifier);
                return _owner.IsNumberFormatVariable
                    ? identifier + "(:" + new NumberFormatVariableDefinition().NumberFormatRegex + ")?"
                    : identifier;
            }
        }
    }
}
