namespace VELTATIA.TRS.API.Core.Models.Validation
{
    /// <summary>
    /// A rule a validation profile skips, by name.
    /// </summary>
    public class SkippedRuleModel
    {
        public string RuleName { get; set; }
    }
}
