/*
 * Response and request shapes for validation profiles. A profile holds categories of rules plus
 * skipped rules, and SubmissionValidation.ToAssignProfile reads its Region, Version, Id, Name and
 * Categories to build a validation request. The requests pick profiles by region and name, and the
 * sealed variant accepts several regions.
 */
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    #region [Response model]
    /// <summary>
    /// Besides its own profile fields, it repeats the submission-side fields of
    /// SubmissionValidation under the same names, such as SubmissionLocation and
    /// ValidatedCategories.
    /// </summary>
    public class ValidationProfileModel
    {
        public long ProfileKey { get; set; }
        public long Id { get; set; }
        public string Name { get; set; }
        public string Region { get; set; }
        public string Version { get; set; }
        public string CriteriaVersion { get; set; }
        public string BaseProfileName { get; set; }
        public string Owner { get; set; }
        public string Description { get; set; }
        public List<ValidationCategoryModel> Categories { get; set; }
        public List<SkippedRuleModel> SkippedRules { get; set; }
        public string SubmissionLocation { get; set; }
        public string SubmissionDtd { get; set; }
        public int ValidatedModules { get; set; }
        public string ProfileRegion { get; set; }
        public string ProfileVersion { get; set; }
        public long ProfileId { get; set; }
        public string ProfileName { get; set; }
        public IDictionary<string, string> ValidatedCategories { get; set; }
        public bool DoesExport { get; set; }
        public bool IsSystem { get; set; }
        public bool IsDefault { get; set; }
    }
    public class ValidationCategoryModel
    {
        public string Name { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// ToAssignProfile joins the Name of every rule here with ";" and does not consult Checked.
        /// </summary>
        public List<RuleModel> Rules { get; set; }
    }
    public class RuleModel
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public bool Checked { get; set; }
        public string Serverity { get; set; }
        public int ServerityID { get; set; }
        public string Description { get; set; }
        public List<string> ClassNames { get; set; }
    }
    public class SkippedRuleModel
    {
        public long SkippedRuleKey { get; set; }
        public long ProfileKey { get; set; }
        public string RuleName { get; set; }
    }
    #endregion

    #region [Request model]
    public class ValidationProfileRequest
    {
        public string Region { get; set; }
        public string Name { get; set; }
    }

    public sealed class ValidationEctd4ProfileRequest
    {
        public string Name { get; set; }
        /// <summary>
        /// Takes a list of regions, where ValidationProfileRequest takes a single Region string.
        /// </summary>
        public List<string> Regions { get; set; }
    }
    #endregion
}
