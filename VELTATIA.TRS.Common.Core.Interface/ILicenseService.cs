/*
 * Answers license questions against an ILicense set through SetLicense and read back through
 * License: whether a product version, module feature, feature option, region or language is
 * supported, and whether demo use applies. Most checks take module and feature names as plain
 * strings, and several have optional parameters with defaults. ExtractFeatureOption returns a
 * string array of the same type that HasFeatureDemoWithoutCheckStartDate and SupportFeatureAsDemo
 * take as optionExtracted, so its result can be passed straight into those calls.
 */
using GARVANEX.License.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface ILicenseService
    {
        string LicenseDateFormat { get;  }

        void SetLicense(ILicense license);

        ILicense License { get; }

        bool VerifyProduct(string productName, string version, bool ignoredCheckProductName = false);

        bool SupportFeature(string module, string feature);

        bool SupportFeatureWithOption(string module, string feature, string option);

        /// <summary>
        /// allowAll defaults to true and featureName to "Server" when omitted.
        /// </summary>
        bool SupportRegionAsModule(string region, string version, bool allowAll = true, string featureName = "Server");

        /// <summary>
        /// Unlike SupportRegionAsModule, the module is passed explicitly; allowAll and
        /// checkServerName both default to true.
        /// </summary>
        bool SupportRegionAsFeature(string module, string region, string version, bool allowAll = true, bool checkServerName = true);

        bool SupportLanguage(string language, string languageCode);

        bool IsRegionAsModuleSupported(string regionlicenseFile, string region, string version, bool allowAll = true);

        bool SupportModuleAsDemo(string module, string feature = null, string startDateName = "");

        /// <summary>
        /// special case
        /// </summary>
        /// <param name="fmodule"></param>
        /// <param name="ffeature"></param>
        /// <param name="dmodule"></param>
        /// <param name="dfeature"></param>
        /// <returns></returns>
        bool SupportModuleAsDemo(string fmodule, string ffeature, string dmodule, string dfeature);

        bool HasFeature(string module, string feature);

        /// <summary>
        /// Returns object rather than bool, so callers must check the runtime type of the result.
        /// </summary>
        object CheckSupportFeature(string module, string feature);

        /// <summary>
        /// allowAll defaults to false here, the reverse of the region checks.
        /// </summary>
        void UpdateLicenseOption(string moduleName, string featureName, string optionValue, bool allowAll = false); 

        string[] ExtractFeatureOption(string feature, string licenseName);

        bool HasFeatureDemo(string feature, string licenseName);

        bool HasFeatureDemoWithoutCheckStartDate(string feature, string licenseName, string[] optionExtracted);

        bool SupportFeatureAsDemo(string feature, string licenseName, string[] optionExtracted);

        /// <summary>
        /// Check if the feature enabled in license and complete with license details check
        /// </summary>
        /// <param name="featureName"></param>
        /// <param name="licenseName"></param>
        /// <param name="isSupportModule"></param>
        /// <returns></returns>
        bool CheckEnabledLicenseForFeature(string featureName, string licenseName, bool isSupportModule = false);

        bool UpdateStartDateOption(string feature, string licenseName);
    }
}
