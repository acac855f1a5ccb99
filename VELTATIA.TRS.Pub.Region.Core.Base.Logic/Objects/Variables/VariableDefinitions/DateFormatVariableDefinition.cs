/*
 * Defines the DateFormat variable definition, which formats a date with a format string taken from
 * the parsed match values, or as a short date when none was given. The two constructors differ
 * only in the pattern they store. Property initializers run before constructor bodies, so
 * DateFormatVarName already holds "DateFormat" when it is copied into _varName.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Enums;

//----------------------------------------------------------//
// <summary>
// Creates a date from the system date according to the given
// date format string.
// </summary>
//----------------------------------------------------------//
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables.VariableDefinitions
{
  public class DateFormatVariableDefinition : VariableDefinition
  {
    public DateFormatVariableDefinition()
    {
      _type = VariableDefinitionType.PublishTime;
      _varName = DateFormatVarName;
      _regex = OneOrMoreAnything;
    }

    public DateFormatVariableDefinition(string regex)
    {
      _type = VariableDefinitionType.PublishTime;
      _varName = DateFormatVarName;
      _regex = regex;
    }

    #region Public Properties

    public string DateFormatVarName { get; } = "DateFormat";

    #endregion

    #region Public Methods

    /// <summary>
    /// If matchValues has a "DateFormat" entry, its text is used as a .NET DateTime format string,
    /// so "yyyy-MM-dd" gives something like "2020-01-31". An invalid format string makes
    /// DateTime.ToString throw. Without an entry, the current culture's short date pattern is used.
    /// </summary>
    public string GetDateFormatString(Hashtable matchValues, DateTime date)
    {
      if (matchValues.ContainsKey(DateFormatVarName))
      {
        return date.ToString(matchValues[DateFormatVarName].ToString());
      }

      else
        return date.ToShortDateString();
    }

    #endregion
  }
}
