/*
 * Presents validation profiles and their rule categories as models, taking each profile from an
 * IProfile obtained through an injected factory that every method calls again. Version lists come
 * from XML profiles, reduced to distinct versions and sorted descending. Category lists take their
 * rules from a profile, or from its base XML profile, and mark each rule checked unless the
 * profile's SkippedRules names it. The section-profile methods read a file name from application
 * settings and return empty lists when the name or profile is missing.
 */
using VELTATIA.TRS.API.Core.Models.Validation;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;
using VELTATIA.TRS.Common.PDF.Interface;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Claims;
using Unity;

namespace VELTATIA.TRS.API.Core.Business.Validation
{
	public class ValidationProfileOption: IDisposable
	{
		#region " Properties "

		/// <summary>
		/// Set by Unity property injection; calling any method before it is set throws
		/// NullReferenceException.
		/// </summary>
		[Dependency]
		public Func<IProfile> ProfileService { get; set; }

		#endregion " Properties "

		#region " Private Properties "

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#endregion " Private Properties "

		#region " Methods "

		public IList<string> GetAllCriteriaVersionsByRegionName(string region)
		{
			// Gives distinct versions in descending string order; for example "2.1", "3.0", "2.1"
			// give ["3.0", "2.1"]. Because the comparison is by string, "9.0" comes before "10.0".
			return GetXmlProfilesByRegion(region)
				.GroupBy(p => p.Version)
				.Select(g => g.First())
				.Select(x => x.Version)
				.OrderByDescending(x => x)
				.Select(x => x)
				.ToList();
		}

		public IList<string> GetAllCriteriaVersionsByRegionNameAndVersion(string region,string regionVersion)
		{
			// Same reduction as above, over profiles filtered by both region and version.
			return GetXmlProfilesByRegionAndVersion(region, regionVersion)
				.GroupBy(p => p.Version)
				.Select(g => g.First())
				.Select(x => x.Version)
				.OrderByDescending(x => x)
				.Select(x => x)
				.ToList();
		}

		public IList<ProfileModel> GetXmlProfilesByRegion(string region)
		{
			return ProfileService().GetXmlProfilesByRegion(region).Select(x => new ProfileModel().ToModel(x)).ToList();
		}

		public IList<ProfileModel> GetXmlProfilesByRegionAndVersion(string region,string regionVersion)
		{
			return ProfileService().GetXmlProfilesByRegionAndVersion(region,regionVersion).Select(x => new ProfileModel().ToModel(x)).ToList();
		}

		public IList<ProfileModel> GetAllProfilesByCriteriaVersion(string region, string version)
		{
			// XML profiles are added first, then stored ones; a profile present in both appears
			// twice.
			var retVal = new List<ProfileModel>();
			var xmlProfile = ProfileService().GetXmlProfilesByCriteriaVersion(region, version);
			foreach(var p in xmlProfile)
				retVal.Add(new ProfileModel().ToModel(p));

			var profile = ProfileService().GetProfilesByCriteriaVersion(region, version);
			foreach (var p in profile)
				retVal.Add(new ProfileModel().ToModel(p));

			return retVal;
		}

		public IList<ProfileCategoryModel> LoadProfileCategories(long profileId)
		{
			var profile = ProfileService().GetProfile(profileId);
			// Categories come from the base XML profile, while skipped rules come from the stored
			// profile, so the result shows the base rule set with this profile's choices; a
			// missing base profile throws.
			var basedProfile = ProfileService().GetXmlProfile(profile.Region, profile.BaseProfileName, true);

			if (basedProfile == null)
			{
				throw new System.Exception("Can not load base profile.");
			}

			return GetProfileCategories(profile, basedProfile);
		}

		public IList<ProfileCategoryModel> GetProfileCategories(IProfile profile, IProfile baseProfile = null)
		{
			// Categories and rules are taken from baseProfile when given, but Checked always comes
			// from profile.SkippedRules.
			var loopProfile = baseProfile == null ? profile : baseProfile;
			IList<ProfileCategoryModel> retVal = new List<ProfileCategoryModel>();

			foreach (var c in loopProfile.Categories)
			{
				var category = new ProfileCategoryModel { Name = c.Name, Title = c.Title, Rules = new List<ProfileRuleModel>() };

				foreach (var r in c.Rules)
				{
					var rule = new ProfileRuleModel
					{
						Name = r.Name,
						ErrorCode = r.Code,
						SeverityId = r.ServerityID,
						Severity = r.Serverity,
						Checked = profile.SkippedRules.Select(r => r.RuleName).Contains(r.Name) == false,
						Description = r.Description,
						ClassNames = r.ClassNames,
					};

					category.Rules.Add(rule);
				}

				retVal.Add(category);
			}

			return retVal;
		}

		public IList<ProfileCategoryModel> LoadXmlProfileCategories(string region, string profileName)
		{
			var profile = ProfileService().GetXmlProfile(region, profileName, true);
			// Unlike LoadProfileCategories, a missing profile gives an empty list rather than an
			// exception.
			if (profile != null)
			{
				return GetProfileCategories(profile);
			}
			return new List<ProfileCategoryModel>();
		}

		public IList<ProfileCategoryModel> LoadXmlSectionProfileCategories()
		{
			// Reads the classic application settings; a missing or empty key yields an empty list.
			var xmlSectionProfileName = ConfigurationManager.AppSettings["DefaultValidationSectionProfileName"];
			if (!string.IsNullOrEmpty(xmlSectionProfileName))
			{
				var profile = ProfileService().GetXmlProfileFromFileName(xmlSectionProfileName);
				if (profile != null)
				{
					return GetProfileCategories(profile);
				}

			}
			return new List<ProfileCategoryModel>();
		}

		public IList<ProfileModel> LoadSectionProfile()
		{
			var xmlSectionProfileName = ConfigurationManager.AppSettings["DefaultValidationSectionProfileName"];
			if (!string.IsNullOrEmpty(xmlSectionProfileName))
			{
				var profile = ProfileService().GetXmlProfileFromFileName(xmlSectionProfileName);
				if (profile != null)
				{
					// Returns at most one model, the configured section profile.
					return new List<ProfileModel>() { new ProfileModel().ToModel(profile) };
				}

			}
			return new List<ProfileModel>();
		}
		#endregion " Methods "

		public void Dispose()
		{
		}

	}
}
