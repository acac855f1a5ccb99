/*
 * String keys for license features and modules; most end in FeatureName, but NumberOfLicense,
 * LanguageModuleName and DMSAgent differ, and DMSAgent's value contains a space.
 */
namespace VELTATIA.TRS.Common.Core.Interface.Constants
{
    public class TrsLicenseConstants
    {
        public const string DemoFeatureName = "Demo";
        public const string ServerFeatureName = "Server";
        public const string StartDateFeatureName = "StartDate";
        public const string AllFeatureName = "All";
        public const string NumberOfLicense = "NumberOfLicense";
        public const string ServerNameFeatureName = "ServerName";
        public const string LanguageModuleName = "Languages";
        public const string DMSAgent = "DMS Agent";
    }
}
