/*
 * Declares what a license manager offers: the loaded license details, a validation check that
 * returns its failure message, the supported DMS type names, and feature queries answered either
 * from the loaded license or from a passed-in license service.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.License
{
    public interface ILicenseManagement
    {
        #region Property Interfaces
        #region Read-only properties
        LicenseInformation LicenseInformation { get; }
        #endregion Read-only properties
        #endregion Property Interfaces

        #region Method Interfaces
        bool ValidateLicense(out string errorMessage);

        IList<string> DmsTypeSupported { get; }

        bool IsFeatureSupport(string feature, string name);

        int GetFeatureLicenseNumber(string feature, string name);

        bool CheckEnabledLicenseForFeature(string moduleName, string featureName, TRS.Common.Core.Interface.ILicenseService _licenseService);

        /// <summary>
        /// isSupportModule defaults to false, so callers that omit it get the non-module form of
        /// the check.
        /// </summary>
        bool CheckEnabledLicense(string moduleName, string featureName, TRS.Common.Core.Interface.ILicenseService licenseService, bool isSupportModule = false);
        #endregion  Method Interfaces
    }
}
