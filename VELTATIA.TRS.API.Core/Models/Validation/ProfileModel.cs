/*
 * Maps a validation profile interface onto the editable model, copying its plain fields one to one
 * and reducing each skipped rule to its name alone.
 */
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;

namespace VELTATIA.TRS.API.Core.Models.Validation
{
    /// <summary>
    /// A validation profile as the client edits it: the rules it skips are named in SkippedRules.
    /// </summary>
    public class ProfileModel
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Region { get; set; }
        public string Version { get; set; }
        public string BaseProfileName { get; set; }
        public string Owner { get; set; }
        public List<SkippedRuleModel> SkippedRules { get; set; }

        /// <summary>
        /// ToModel ignores the instance it is called on and builds a fresh model, so any instance,
        /// even an empty one, can be used to call it.
        /// </summary>
        public ProfileModel ToModel(IProfile profile)
        {
            // A profile whose SkippedRules is null yields an empty list, so the client never
            // receives null for it.
            return new ProfileModel()
            {
                Id = profile.ID,
                Name = profile.Name,
                Description = profile.Description,
                Region = profile.Region,
                Version = profile.Version,
                BaseProfileName = profile.BaseProfileName,
                Owner = profile.Owner,
                SkippedRules = profile.SkippedRules?.Select(r => new SkippedRuleModel { RuleName = r.RuleName }).ToList() ?? new List<SkippedRuleModel>()
            };
        }
    }
}
