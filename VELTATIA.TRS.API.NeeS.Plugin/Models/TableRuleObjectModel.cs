/*
 * Copies one table match rule: case handling, rule type, match action, match string, and whether
 * it is a simple rule.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class TableRuleObjectModel
    {
        public bool IgnoreCase { get; set; }
        public TableMatchRuleType RuleType { get; set; }
        public TableMatchAction MatchAction { get; set; }
        public string MatchString { get; set; }
        public bool IsSimpleRule { get; set; }


        /// <summary>
        /// The optional argument makes this the parameterless constructor too; with null, every
        /// property keeps its default: false, the enum default, or a null string.
        /// </summary>
        public TableRuleObjectModel(ITableMatchRule matchRule = null)
        {
            if (matchRule != null)
            {
                IgnoreCase = matchRule.IgnoreCase;
                RuleType = matchRule.RuleType;
                MatchAction = matchRule.MatchAction;
                MatchString = matchRule.MatchString;
                IsSimpleRule = matchRule.IsSimpleRule;
            }
        }
    }
}
