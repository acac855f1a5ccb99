/*
 * Bundles the data for a license information view: column definitions, per-feature license rows,
 * about-us details and free-form extra key/value text.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models
{
    public class LicenseInformationModel
    {
        public List<LicenseInformationColumnModel> Columns { get; set; }
        public List<LicenseInformationItemModel> LicenseItems { get; set; }
        public AboutUsInformationModel LicenseInformation { get; set; }
        /// <summary>
        /// The empty dictionary remains only when the parameterless constructor is used. The
        /// four-argument constructor overwrites it with whatever is passed, including null.
        /// </summary>
        public Dictionary<string, string> AdditionalInformation { get; set; } = new Dictionary<string, string>();

        public LicenseInformationModel(
            List<LicenseInformationColumnModel> columns,
            List<LicenseInformationItemModel> licenseItems,
            AboutUsInformationModel licenseInfo,
            Dictionary<string, string> additionalInfo)
        {
            Columns = columns;
            LicenseItems = licenseItems;
            LicenseInformation = licenseInfo;
            AdditionalInformation = additionalInfo;
        }

        /// <summary>
        /// Leaves Columns, LicenseItems and LicenseInformation null; only AdditionalInformation
        /// starts filled.
        /// </summary>
        public LicenseInformationModel()
        {
        }
    }
}
