using VELTATIA.TRS.Common.Core.Interface.Enums;
using System.Diagnostics.CodeAnalysis;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// AttributeVariableDefinition implementation
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AttributeVariableDefinition : VariableDefinition
    {
        /// <summary>
        /// AttributeVarName property
        /// </summary>
        public string AttributeVarName { get; } = "Attribute";

        /// <summary>
        /// Constructor for AttributeVariableDefinition
        /// </summary>
        public AttributeVariableDefinition()
        {
            // The fields are set directly on the VariableDefinition base; the default pattern is
            // the base's AlphaNumericWhitespaceUnderscoreHyphen.
            _type = VariableDefinitionType.Attribute;
            _varName = AttributeVarName;
            _regex = AlphaNumericWhitespaceUnderscoreHyphen;
        }

        /// <summary>
        /// Constructor for AttributeVariableDefinition, when you have more complex business rules in relation to the variable.
        /// e.g. change the separator when required.
        /// </summary>
        /// <param name="regex"></param>
        public AttributeVariableDefinition(string regex)
        {
            _type = VariableDefinitionType.Attribute;
            // This matches the default constructor except for the pattern, which is stored as
            // given without any check.
            _varName = AttributeVarName; _regex = regex;
        }
    }
}
