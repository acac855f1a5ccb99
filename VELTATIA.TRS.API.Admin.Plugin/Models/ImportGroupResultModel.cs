using System.Collections.Generic;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// Outcome of a group import: one message per group in resultList, and a count for each
    /// outcome.
    /// </summary>
    public class ImportGroupResultModel
    {
        public List<DomainConfigModel> resultList { get; set; } = new List<DomainConfigModel>();
        public int Success { get; set; }
        public int Failed { get; set; }
        public int InvalidUser { get; set; }
        public int InvalidInformation { get; set; }
        public int ExistedInformation { get; set; }
        public int InvalidProductLicense { get; set; }
    }
}
