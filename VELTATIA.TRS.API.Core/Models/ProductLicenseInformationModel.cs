/*
 * The license of one product version: licensee, key, license type and its feature list.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models
{
    public class ProductLicenseInformationModel
    {
        public string ProductVersion { get; set; }
        public string LicenseTo { get; set; }
        public string LicenseKey { get; set; }
        public string LicenseType { get; set; }
        public IList<FeatureInformationModel> Features { get; set; }

        /// <summary>
        /// Features starts as an empty list, so a product without features reads as an empty list
        /// rather than null.
        /// </summary>
        public ProductLicenseInformationModel()
        {
            Features = new List<FeatureInformationModel>();
        }
    }
}
