using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using System;

namespace VELTATIA.TRS.Pub.Framework.Interface.Enums
{
    /// <summary>
    /// Supported eCTD domains that are applicable for creating a publication as an eCTD.
    /// </summary>
    public enum EctdRegion
    {
        /// <summary>
        /// US - Centers for Drug Evaluation and Research (CDER)
        /// </summary>
        [TrsLocalization(nameKey: "lblUnitedStates")]
        US = 0,
        /// <summary>
        /// EU - European Medical Agency (EMEA)
        /// </summary>
        [TrsLocalization(nameKey: "lblEU")]
        EU = 1,
        /// <summary>
        /// EU09 - European Medicine Evaluation Agency (2009)
        /// </summary>
        [TrsLocalization(nameKey: "lblEU09")]
        EU09 = 2,
        /// <summary>
        /// Japan
        /// </summary>
        [TrsLocalization(nameKey: "lblJapan")]
        JP = 3,
        /// <summary>
        /// Canada - Health Canada
        /// </summary>
        [TrsLocalization(nameKey: "lblCanada")] 
        CA = 4,
        /// <summary>
        /// Australia - Therapeutic Goods Administration (TGA)
        /// </summary>
        [TrsLocalization(nameKey: "lblAustralia")]
        AU = 5,
        /// <summary>
        /// Switzerland
        /// </summary>
        [TrsLocalization(nameKey: "lblSwitzerland")]
        CH = 6,
        /// <summary>
        /// General Common
        /// </summary>
        [TrsLocalization(nameKey: "lblGeneralCommon")]
        GC = 7,
        /// <summary>
        /// South Africa - South African Health Products Regulatory Authority (SAHPRA)
        /// </summary>
        [TrsLocalization(nameKey: "lblSouthAfrica")]
        ZA = 8,
        /// <summary>
        /// Unknown eCTD domain.
        /// </summary>
        [TrsLocalization(nameKey: "lblUnknown")]
        Unknown = 9,
        // No region found in an imported eCTD's regional folder.
        [TrsLocalization(nameKey: "lblNA")]
        NA = 10,
        // A regional file that only holds the schema, with no region of its own.
        [TrsLocalization(nameKey: "lblNA")]
        X_Schema = 11
    }
}
