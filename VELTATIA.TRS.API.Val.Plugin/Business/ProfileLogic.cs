using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.API.Core.Models.Validation;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.API.Val.Plugin.Business
{
    /// <summary>
    /// Creates, updates, deletes and lists validation profiles and their skipped rules, writing an
    /// audit entry for each change.
    /// </summary>
    public class ProfileLogic : BaseValLogic
    {
        [global::Unity.Dependency]
        public Func<IProfile> ProfileService { set; get; }

        [global::Unity.Dependency]
        public Func<ISkippedRule> SkippedRuleService { set; get; }

        public async System.Threading.Tasks.Task<long> CreateProfile(ProfileModel profileModel)
        {
            var profile = ProfileService();
            profile.DataModel.Name = profileModel.Name;
            profile.DataModel.Region = profileModel.Region;
            profile.DataModel.Version = profileModel.Version;
            profile.DataModel.BaseProfileName = profileModel.BaseProfileName;
            profile.DataModel.Owner = profileModel.Owner;
            profile.DataModel.Description = profileModel.Description;
            // The profile is inserted first so its ProfileKey exists before the skipped rules that
            // reference it are inserted.
            profile.InsertDb();
            // Throws if SkippedRules is null, unlike UpdateProfile, which tolerates a null list.
            if (profileModel.SkippedRules.Count > 0)
            {
                // Rules are inserted concurrently, so their insertion order is not fixed.
                Parallel.ForEach(profileModel.SkippedRules, rule =>
                {
                    var skippedRule = SkippedRuleService();
                    skippedRule.DataModel.RuleName = rule.RuleName;
                    skippedRule.DataModel.ProfileKey = profile.DataModel.ProfileKey;
                    skippedRule.InsertDb();
                });
                
            }

            ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(GetServiceHelper().LoginService.User.ID,                (int)AuditTraiConstants.VALIDATION_PROFILE_TYPE, "AuditTrail.Validation.Profile.Created.1", profile.DataModel.Name));
            
            return await System.Threading.Tasks.Task.FromResult(profile.DataModel.ProfileKey);
        }
        public async System.Threading.Tasks.Task<bool> UpdateProfile(ProfileModel profileModel)
        {
            // Existing skipped rules are all deleted and then recreated from the model, so the
            // model's list fully replaces them; a null or empty list leaves the profile with none.
            var profile = ProfileService().GetProfile(profileModel.Id);
            profile.DataModel.Name = profileModel.Name;
            profile.DataModel.Region = profileModel.Region;
            profile.DataModel.Version = profileModel.Version;
            profile.DataModel.BaseProfileName = profileModel.BaseProfileName;
            profile.DataModel.Owner = profileModel.Owner;
            profile.DataModel.Description = profileModel.Description;
            profile.UpdateDb();
            // Deletions run concurrently and must finish before the inserts below start;
            // Parallel.ForEach returns only once every item is done.
            Parallel.ForEach(profile.SkippedRules, rule => 
            {
                rule.DeleteDb();
            });

            if (profileModel.SkippedRules?.Count > 0)
            {
                Parallel.ForEach(profileModel.SkippedRules, rule =>
                {
                    var skippedRule = SkippedRuleService();
                    skippedRule.DataModel.RuleName = rule.RuleName;
                    skippedRule.DataModel.ProfileKey = profile.DataModel.ProfileKey;
                    skippedRule.InsertDb();
                });

            }

            ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(GetServiceHelper().LoginService.User.ID,(int)AuditTraiConstants.VALIDATION_PROFILE_TYPE, "AuditTrail.Validation.Profile.Modified.1", profile.DataModel.Name));

            return await System.Threading.Tasks.Task.FromResult(true);
        }

        public bool DeleteByKey(long profileKey)
        {
            var dbDeleted = false;
            var profile = ProfileService().GetProfile(profileKey);
            // An unknown key returns false and writes no audit entry.
            if (profile != null)
            {
                dbDeleted = true;
                try
                {
                    //rule in profile
                    if (profile.SkippedRules.Count > 0)
                    {
                        // Skipped rules are deleted before the profile itself, because they
                        // reference its key.
                        foreach (var skippedRule in profile.SkippedRules)
                        {
                            skippedRule.DeleteDb();
                        }
                    }
                    profile.DeleteDb();
                }
                catch (Exception e)
                {
                    Log.Fatal("DeleteByKey throws exception", e);
                    dbDeleted = false;
                }
            }
            // The deletion is audited even when the database delete failed and false is returned.
            if (profile != null)
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(GetServiceHelper().LoginService.User.ID, (int)AuditTraiConstants.VALIDATION_PROFILE_TYPE, "AuditTrail.Validation.Profile.Deleted.1", profile.DataModel.Name));

            return dbDeleted;
        }

        public IList<IProfile> GetAllDBProfiles(string region)
        {
            return ProfileService().GetProfiles(region);
        }

        public ProfileModel GetXmlProfile(string region, string profileName)
        {
            IProfile profile = null;
            // "All" selects the overload that takes no region; any other value filters by region.
            if (region == "All")
            {
                profile = ProfileService().GetXmlProfile(profileName, true);
            }
            else
            {
                profile = ProfileService().GetXmlProfile(region, profileName, true);
            }

            if (profile != null)
                return new ProfileModel().ToModel(profile);
            // A missing profile yields an empty model rather than null, unlike GetProfileByName.
            return new ProfileModel();
        }

        public IList<ProfileModel> GetAllProfiles()
        {
            var profileList = ProfileService().GetAllRegionalProfiles();
            // The default profile is added to the regional list only when the configured file
            // resolves to a profile.
            var profileName = ConfigurationManager.AppSettings["DefaultValidationSectionProfileName"];
            var defaultProfile = ProfileService().GetXmlProfileFromFileName(profileName);
            if (defaultProfile != null)
            {
                profileList.Add(defaultProfile);
            }
            return profileList.Select(x => new ProfileModel().ToModel(x)).ToList();
        }

        public IList<ProfileModel> GetXmlProfiles(string regionName, string dtdVersion)
        {
            return ProfileService().GetXmlProfilesByDtd(regionName, dtdVersion).Select(x => new ProfileModel().ToModel(x)).ToList();
        }

        public ProfileModel GetProfile(long profileId)
        {
            var profile = ProfileService().GetProfile(profileId);
            return new ProfileModel().ToModel(profile);
        }
        public ProfileModel GetProfileByName(string name)
        {
            var profile = ProfileService().GetProfileByName(name);
            if (profile != null)
            {
                return new ProfileModel().ToModel(profile);
            }
            return null;
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
