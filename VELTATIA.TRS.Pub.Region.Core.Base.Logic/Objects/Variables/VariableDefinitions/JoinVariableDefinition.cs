/*
 * Defines the Join variable definition, which lets a "Join" match value replace the separator a
 * caller asks for. Property initializers run before constructor bodies, so JoinVarName is already
 * "Join" when it is copied into _varName.
 */
using System.Collections;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables.VariableDefinitions
{
  public class JoinVariableDefinition : VariableDefinition
  {
    public JoinVariableDefinition()
    {
      _type = VariableDefinitionType.PublishTime;
      _varName = JoinVarName;
      _regex = OneOrMoreAnythingNonUnescapedQuotes;
    }

    public JoinVariableDefinition(string regex)
    {
      _type = VariableDefinitionType.PublishTime;
      _varName = JoinVarName;
      _regex = regex;
    }

    #region Public Properties

    public string JoinVarName { get; } = "Join";

    #endregion

    #region Public Methods

    /// <summary>
    /// The separator from matchValues wins over joinString. For example, with "Join" set to " / ",
    /// names "A" and "B" give "A / B"; without that entry and a separator of " to ", they give "A
    /// to B". Null items become empty text through string.Join.
    /// </summary>
    public string Join(Hashtable matchValues, string joinString, params string[] varsToJoin)
    {
      if (matchValues.ContainsKey(JoinVarName))
      {
        joinString = matchValues[JoinVarName].ToString();
      }

      return string.Join(joinString, varsToJoin);
    }

    #endregion
  }
}
