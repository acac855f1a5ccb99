/*
 * Defines the MetadataCategory variable of the MetaData type by setting the base class's name,
 * pattern and type fields. The parameterless constructor applies the base's alphanumeric,
 * whitespace, underscore and hyphen pattern, while the other constructor takes a caller-supplied
 * regex.
 */
using VELTATIA.TRS.Common.Core.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class MetadataCategoryVariableDefinition : VariableDefinition
    {
        #region Constants

        public string MetadataCategoryVarName { get; } = "MetadataCategory";

        #endregion

        #region Constructor

        public MetadataCategoryVariableDefinition() : base()
        {
            _varName = MetadataCategoryVarName;
            _regex = AlphaNumericWhitespaceUnderscoreHyphen;
            _type = VariableDefinitionType.MetaData;
        }

        public MetadataCategoryVariableDefinition(string regex) : base()
        {
            _varName = MetadataCategoryVarName;
            _regex = regex;
            _type = VariableDefinitionType.MetaData;
        }

        #endregion
    }
}
