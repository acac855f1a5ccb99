using GARVANEX.License.Interface;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models
{
    public class AboutUsInformationModel
    {
        public string ProductName { get; set; }
        public string LicenseTo { get; set; }
        public LicenseType Lease { get; set; }
        public string LicenseType { get; set; }
        public string CopyRight { get; set; }

        public List<string> LicenseKeys { get; set; }

        public List<string> ProductVersions { get; set; }

        public string ThridPartyLink { get; set; }

        public List<LicenseDMSSupportModel> DMSSupport { get; set; }

        /// <summary>
        /// Starts the three lists empty, so callers can Add to them without a null check.
        /// </summary>
        public AboutUsInformationModel()
        {
            LicenseKeys = new List<string>();
            ProductVersions = new List<string>();
            DMSSupport = new List<LicenseDMSSupportModel>();
        }
    }
}
