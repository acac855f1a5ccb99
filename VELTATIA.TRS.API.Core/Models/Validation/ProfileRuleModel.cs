using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models.Validation
{
    /// <summary>
    /// One validation rule of a category: its code, severity and the class names that check it.
    /// </summary>
    public class ProfileRuleModel
    {
        public string Name { get; set; }
        public string ErrorCode { get; set; }
        public int SeverityId { get; set; }
        public string Severity { get; set; }
        public bool Checked { get; set; }
        public string Description { get; set; }
        public IList<string> ClassNames { get; set; }
    }
}
