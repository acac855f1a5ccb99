namespace VELTATIA.TRS.Common.Data.Domain
{
    /// <summary>
    /// Names one rule that the profile given by ProfileKey leaves out of validation.
    /// </summary>
    public class ValSkippedRule
    {
        public long SkippedRuleKey { get; set; } // SkippedRuleKey (Primary key)
        public long ProfileKey { get; set; } // ProfileKey
        public string RuleName { get; set; } // RuleName (length: 4000)
    }
}
