using System.Collections.Generic;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// One filter of the eCTD access page: what it filters on and its choices as key and name.
    /// </summary>
    public class AdminEctdAccessFilterModel
    {
        public AdminEctdAccessFilterTypeEnum FilterType { get; set; }
        public IList<KeyValuePair<long, string>> FilterList { get; set; }
    }
}
