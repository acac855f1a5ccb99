/*
 * Carries the settings for validating one submission: dossier and submission keys, location, DTD,
 * profile choice and export flags. Submission.ToValidationModel fills the submission side, and
 * ToAssignProfile builds a fresh instance that joins a validation profile with that location and
 * DTD.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public class SubmissionValidation
    {
        public long DossierKey { get; set; }
        public string DossierName { get; set; }
        public string DossierType { get; set; }
        public long SubmissionKey { get; set; }
        public string SequenceNumber { get; set; }
        public DateTime? LastValidatedDate { get; set; }
        public int ExportXMLReportType { get; set; }
        public string RegionName { get; set; }
        public string SubmissionLocation { get; set; }
        public string SubmissionDtd { get; set; }
        public int ValidatedModules { get; set; }
        public string ProfileRegion { get; set; }
        public string ProfileVersion { get; set; }
        public long ProfileId { get; set; }
        public string ProfileName { get; set; }
        public IDictionary<string, string> ValidatedCategories { get; set; }
        /// <summary>
        /// Defaults to true, and ToAssignProfile does not set it, so its result keeps true.
        /// </summary>
        public bool IsSupportEAEUFileName { get; set; } = true;
        public bool DoesExport { get; set; }
        public int ProductId { get; set; }
        public ModulePrivilege ModulePrivilege { get; set; }
        public string ApplicationNumber { get; set; }

        /// <summary>
        /// Uses only its arguments, not this instance. Each category maps to its rule names joined
        /// by ";", so rules R1 and R2 give "R1;R2". Every rule is listed whatever its Checked
        /// value, and a repeated category name makes Dictionary.Add throw. SubmissionDtd becomes
        /// the region name, a space, then the DTD. ValidatedModules is a fixed value, and keys such
        /// as DossierKey and SubmissionKey stay at their defaults.
        /// </summary>
        public SubmissionValidation ToAssignProfile(ValidationProfileModel profile, SubmissionValidation subDtd)
        {
            var categories = new Dictionary<string, string>();
            profile.Categories.ForEach(model =>
            {
                string checkedValues = string.Join(";", model.Rules.Select(rule => rule.Name));
                categories.Add(model.Name, checkedValues);
            });
            return new SubmissionValidation()
            {
                ProfileRegion = profile.Region,
                ProfileVersion = profile.Version,
                ProfileId = profile.Id,
                ProfileName = profile.Name,
                ValidatedCategories = categories,
                SubmissionDtd = subDtd.RegionName + " " + subDtd.SubmissionDtd,
                SubmissionLocation = subDtd.SubmissionLocation,
                ValidatedModules = 69905,
                DoesExport = true
            };
        }
        public string IchVersion { get; set; }
    }
}
