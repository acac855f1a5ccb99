/*
 * Column names pairing a ProfileKey with a RuleName for skipped rules.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class SkippedRuleColumn
    {
        public const string SkippedRuleKey = "SkippedRuleKey";
        public const string ProfileKey = "ProfileKey";
        public const string RuleName = "RuleName";
    }
}
