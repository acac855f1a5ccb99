using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models
{
    public class ProductLicenseInformation
    {
        public string ProductName { get; set; }
        public string LicenseTo { get; set; }
        public string CopyRight { get; set; }
        public List<string> LicenseKeys { get; set; }
        public List<string> ProductVersions { get; set; }
        public string ThridPartyLink { get; set; }

        /// <summary>
        /// Creates both lists empty, so callers can add keys and versions straight away without
        /// null checks.
        /// </summary>
        public ProductLicenseInformation()
        {
            this.LicenseKeys = new List<string>();
            this.ProductVersions = new List<string>();
        }
    }
}
