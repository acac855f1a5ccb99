using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models.Validation
{
    /// <summary>
    /// A category of validation rules, with each rule marked checked unless the profile skips it.
    /// </summary>
    public class ProfileCategoryModel
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public List<ProfileRuleModel> Rules { get; set; }
    }
}
