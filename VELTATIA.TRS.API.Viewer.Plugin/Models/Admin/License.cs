/*
 * Carries viewer licence details as strings, together with a list of per-feature licence entries
 * that add numeric counts to a base feature model.
 */
using VELTATIA.TRS.API.Core.Models;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Admin
{
    public  class ViewerLicenseInfo
    {
        public string Version { get; set; }
        public string Key { get; set; }

        public string Expired { get; set; }

        public string Type { get; set; }
        public string Demo { get; set; }

        public string RegisterTo { get; set; }

        /// <summary>
        /// Starts as an empty list, so reading Features is never null unless a caller assigns null.
        /// </summary>
        public IList<FeaturerLicense> Features { get; set; } = new List<FeaturerLicense>();
    }

    public class FeaturerLicense : FeatureInformationModel
    {
        public int NumberOfLicense { get; set; }
        public int HasBeenUsed { get; set; }
    }
}
