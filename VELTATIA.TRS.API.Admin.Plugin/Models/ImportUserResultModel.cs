using System.Collections.Generic;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// Outcome of a user import: one message per user in resultList, and a count for each
    /// outcome, the groups created for the users included.
    /// </summary>
    public class ImportUserResultModel
    {
        public List<DomainConfigModel> resultList { get; set; } = new List<DomainConfigModel>();
        public int Success { get; set; }
        public int Failed { get; set; }
        public int InvalidGroup { get; set; }
        public int InvalidInformation { get; set; }
        public int InvalidProductLicense { get; set; }
        public int InvalidSSOLicense { get; set; }
        public int ExistedInformation { get; set; }
        public int SuccessGroup { get; set; }
        public int FailedGroup { get; set; }
    }
}
